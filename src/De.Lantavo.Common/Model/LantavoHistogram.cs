using System.Linq;

namespace De.Lantavo.Common.Model
{
    public abstract class LantavoHistogram
    {
        // the first value at which the cumulative count reaches half the total
        protected static int Median(int[] counts)
        {
            double half = counts.Sum(count => (long)count) / 2.0;
            long cumulative = 0;
            for (int value = 0; value < counts.Length; value++)
            {
                cumulative += counts[value];
                if (cumulative >= half)
                {
                    return value;
                }
            }

            return counts.Length - 1;
        }
    }
}
