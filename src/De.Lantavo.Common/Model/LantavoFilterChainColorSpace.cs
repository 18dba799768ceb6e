/*
 * Three filter chain colour spaces, with values 0 to 2.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoFilterChainColorSpace
    {
        BitMonochrome,
        GreyScale,
        RGBA
    }
}
