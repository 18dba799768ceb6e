/*
 * Data for one filter point: its value plus adaptive and colorized flags.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFilterPoint
    {
        public bool IsAdaptive { get; set; }

        public bool IsColorized { get; set; }

        public LantavoFilterValue Value { get; set; } = new LantavoFilterValue();
    }
}
