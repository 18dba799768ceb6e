/*
 * Color is an alias of ColorRgb, with value 2; Bitonal is 0.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoColorMode
    {
        Bitonal,
        GrayScale,
        ColorRgb,
        Color = ColorRgb
    }
}
