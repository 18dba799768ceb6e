namespace De.Lantavo.Common.Model
{
    public class LantavoPrintSetting
    {
        public LantavoNestMode NestingMode { get; set; }

        public double NestingDistance { get; set; }

        public bool SavePaperCut { get; set; }

        public int MaximumCount { get; set; }

        public double MaximumHeight { get; set; }

        /// <summary>
        ///     Gets the maximum count, or no limit where it is 0.
        /// </summary>
        public int EffectiveMaximumCount
        {
            get { return MaximumCount > 0 ? MaximumCount : int.MaxValue; }
        }

        /// <summary>
        ///     Gets the maximum height, or no limit where it is 0.
        /// </summary>
        public double EffectiveMaximumHeight
        {
            get { return MaximumHeight > 0 ? MaximumHeight : double.MaxValue; }
        }
    }
}
