/*
 * Lab histogram built from three count arrays, indexed by value. It gives a median colour and a
 * radius: the square root of the summed variances of L, a and b.
 */
using System;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    public class LantavoHistogramLab : LantavoHistogram
    {
        // index i of a and b stands for the value i - 128
        private const int AB_OFFSET = 128;
        /// <summary>
        /// The arrays are kept, not copied. Each index is a value and each entry is the pixel count
        /// at that value.
        /// </summary>
        private readonly int[] _l;
        private readonly int[] _a;
        private readonly int[] _b;

        public LantavoHistogramLab(int[] l, int[] a, int[] b)
        {
            _l = l;
            _a = a;
            _b = b;
        }

        public LantavoLabColorValue CalculateMedianColor()
        {
            // The a and b medians are shifted back, so median index 130 gives 2.
            return new LantavoLabColorValue { ValueL = Median(_l), ValueA = Median(_a) - AB_OFFSET, ValueB = Median(_b) - AB_OFFSET };
        }

        public double CalculateRadius()
        {
            // Sums variances, not standard deviations; variances 4, 9 and 12 give sqrt(25) = 5.
            return Math.Sqrt(Variance(_l) + Variance(_a) + Variance(_b));
        }

        // population variance; the offset of a and b does not change it
        private static double Variance(int[] counts)
        {
            // An empty or all-zero histogram has variance 0, which avoids dividing by zero.
            long total = counts.Sum(count => (long)count);
            if (total == 0)
            {
                return 0.0;
            }

            // Count-weighted mean index: counts {1, 0, 3} give (0 + 0 + 6) / 4 = 1.5.
            double mean = counts.Select((count, value) => (double)count * value).Sum() / total;
            return counts.Select((count, value) => count * (value - mean) * (value - mean)).Sum() / total;
        }
    }
}
