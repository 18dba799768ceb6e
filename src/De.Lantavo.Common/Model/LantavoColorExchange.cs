/*
 * Pairs a source and a target Lab colour with a radius. Both colours start as new default values
 * and the radius starts at zero.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoColorExchange
    {
        public LantavoLabColorValue SourceColor { get; set; } = new LantavoLabColorValue();

        public LantavoLabColorValue TargetColor { get; set; } = new LantavoLabColorValue();

        public short ExchangeRadius { get; set; }
    }
}
