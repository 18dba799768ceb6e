/*
 * RGB histogram made of one count array per channel, indexed by channel value. It computes a
 * median colour, black and white points that each let 0.5 % of the pixels fall beyond them, and a
 * picker variant. The picker variant uses the highest value present as black and the lowest
 * present as white. A point that is not colorized becomes grey, with all channels set to their
 * integer mean. LantavoFilterManager passes the automatic points to the filter chain.
 */
using System;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    public class LantavoHistogramRgb : LantavoHistogram
    {
        /// <summary>
        /// 0.005 is the 0.5 % of all pixels allowed beyond each point.
        /// </summary>
        private const double CLIPPED_FRACTION = 0.005;
        private readonly int[] _red;
        private readonly int[] _green;
        private readonly int[] _blue;

        public LantavoHistogramRgb(int[] red, int[] green, int[] blue)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }

        public LantavoRgbColorValue CalculateMedianColor()
        {
            return new LantavoRgbColorValue { ValueR = Median(_red), ValueG = Median(_green), ValueB = Median(_blue) };
        }

        public LantavoBlackWhitePoint CalculateBlackWhitePoints(bool blackColorized, bool whiteColorized)
        {
            LantavoRgbColorValue blackPoint = new LantavoRgbColorValue { ValueR = BlackPoint(_red), ValueG = BlackPoint(_green), ValueB = BlackPoint(_blue) };
            LantavoRgbColorValue whitePoint = new LantavoRgbColorValue { ValueR = WhitePoint(_red), ValueG = WhitePoint(_green), ValueB = WhitePoint(_blue) };
            // A point that is not colorized gets three equal channels.
            if (!blackColorized)
            {
                SetToMean(blackPoint);
            }
            if (!whiteColorized)
            {
                SetToMean(whitePoint);
            }

            return new LantavoBlackWhitePoint { BlackPoint = blackPoint, WhitePoint = whitePoint };
        }

        public LantavoBlackWhitePoint CalculateBlackWhitePointsForPicker()
        {
            return new LantavoBlackWhitePoint
            {
                BlackPoint = new LantavoRgbColorValue { ValueR = HighestPresent(_red), ValueG = HighestPresent(_green), ValueB = HighestPresent(_blue) },
                WhitePoint = new LantavoRgbColorValue { ValueR = LowestPresent(_red), ValueG = LowestPresent(_green), ValueB = LowestPresent(_blue) }
            };
        }

        // the highest value v with at most 0.5 % of the pixels below v
        private static int BlackPoint(int[] counts)
        {
            double limit = counts.Sum(count => (long)count) * CLIPPED_FRACTION;
            long below = 0;
            int blackPoint = 0;
            // Example with 1000 pixels and a limit of 5, where counts start 2, 2, 3: value 0 gives
            // a below-count of 2, value 1 gives 4, value 2 gives 7, then the loop stops and
            // returns 2. An all-zero array returns the last index, and an empty array returns 0.
            for (int value = 0; value < counts.Length && below <= limit; value++)
            {
                blackPoint = value;
                below += counts[value];
            }

            return blackPoint;
        }

        // the lowest value v with at most 0.5 % of the pixels above v
        private static int WhitePoint(int[] counts)
        {
            double limit = counts.Sum(count => (long)count) * CLIPPED_FRACTION;
            long above = 0;
            int whitePoint = counts.Length - 1;
            // This mirrors BlackPoint from the top. An all-zero array runs down to 0 and returns
            // 0, so an empty histogram puts white below black.
            for (int value = counts.Length - 1; value >= 0 && above <= limit; value--)
            {
                whitePoint = value;
                above += counts[value];
            }

            return whitePoint;
        }

        private static int HighestPresent(int[] counts)
        {
            // With no value present, FindLastIndex gives -1, which is clamped to 0.
            return Math.Max(Array.FindLastIndex(counts, count => count > 0), 0);
        }

        private static int LowestPresent(int[] counts)
        {
            int index = Array.FindIndex(counts, count => count > 0);
            // With no value present, the result is the last index.
            return index < 0 ? counts.Length - 1 : index;
        }

        private static void SetToMean(LantavoRgbColorValue color)
        {
            // Integer division truncates: 10, 11 and 13 give 34 / 3 = 11.
            int mean = (color.ValueR + color.ValueG + color.ValueB) / 3;
            color.ValueR = mean;
            color.ValueG = mean;
            color.ValueB = mean;
        }
    }
}
