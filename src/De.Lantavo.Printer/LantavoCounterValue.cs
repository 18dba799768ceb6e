/*
 * A counter reading: a value plus a numeric unit code.
 */
namespace De.Lantavo.Printer
{
    public class LantavoCounterValue
    {
        public double Value { get; set; }

        public long Unit { get; set; }
    }
}
