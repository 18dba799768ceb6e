namespace De.Lantavo.Common.Model
{
    public class LantavoScanCounter
    {
        public long Count { get; set; }

        /// <summary>
        ///     Gets or sets the scanned length in millimetres.
        /// </summary>
        public double RunLength { get; set; }
    }
}
