/*
 * An RGB color as three integers, with no range checks.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoRgbColorValue
    {
        public int ValueR { get; set; }

        public int ValueG { get; set; }

        public int ValueB { get; set; }
    }
}
