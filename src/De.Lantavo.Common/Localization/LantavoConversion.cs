using System.Globalization;

namespace De.Lantavo.Common.Localization
{
    public static class LantavoConversion
    {
        private static readonly LantavoUnitSystemInfo MetricSystem = new LantavoUnitSystemInfo(new LantavoUnitInfo("m", 1000.0));
        private static readonly LantavoUnitSystemInfo EnglishSystem = new LantavoUnitSystemInfo(new LantavoUnitInfo("ft", 304.8));

        /// <summary>
        ///     Gets the English (feet) unit system for a culture whose region is not metric, else the metric (metres) one.
        /// </summary>
        public static LantavoUnitSystemInfo GetFallbackSystem(CultureInfo culture)
        {
            return IsMetric(culture) ? MetricSystem : EnglishSystem;
        }

        // a culture without region (invariant or neutral) counts as metric
        private static bool IsMetric(CultureInfo culture)
        {
            return culture.IsNeutralCulture || string.IsNullOrEmpty(culture.Name) || new RegionInfo(culture.Name).IsMetric;
        }
    }
}
