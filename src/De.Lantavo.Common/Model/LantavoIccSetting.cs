namespace De.Lantavo.Common.Model
{
    public class LantavoIccSetting
    {
        /// <summary>
        ///     Gets or sets the name of the RGB input profile.
        /// </summary>
        public string RgbInputProfile { get; set; }
    }
}
