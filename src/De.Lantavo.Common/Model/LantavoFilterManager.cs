/*
 * Helpers for the black and white point filter: one decides whether a pre-scan is needed, the
 * other fills the filter from a histogram.
 */
using System;
using De.DalnoVel;

namespace De.Lantavo.Common.Model
{
    public static class LantavoFilterManager
    {
        public static bool FilterNeedsPreScan(LantavoFilterBlackWhitePoint filter)
        {
            // A pre-scan is needed if either point is adaptive.
            return filter.BlackPoint.IsAdaptive || filter.WhitePoint.IsAdaptive;
        }

        public static void SetBlackAndWhitePointOnFilter(LantavoFilterBlackWhitePoint filter, LantavoHistogram histogram)
        {
            LantavoHistogramRgb histogramRgb = histogram as LantavoHistogramRgb;
            // Only an RGB histogram changes the filter; a Lab histogram or null is ignored.
            if (histogramRgb != null)
            {
                LantavoFilterChainManager.SetBlackWhiteOnFilter(filter, histogramRgb.CalculateBlackWhitePoints(filter.BlackPoint.IsColorized, filter.WhitePoint.IsColorized));
            }
        }
    }
}
