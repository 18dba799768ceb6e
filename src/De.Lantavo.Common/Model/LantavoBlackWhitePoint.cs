/*
 * Black and white point as RGB colours; each starts as a new default colour value.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoBlackWhitePoint
    {
        public LantavoRgbColorValue BlackPoint { get; set; } = new LantavoRgbColorValue();

        public LantavoRgbColorValue WhitePoint { get; set; } = new LantavoRgbColorValue();
    }
}
