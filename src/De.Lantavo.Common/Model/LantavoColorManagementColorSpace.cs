/*
 * RGB is an alias of ColorRgb, both 0, so the enum has only two distinct values.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoColorManagementColorSpace
    {
        ColorRgb,
        RGB = ColorRgb,
        Lab
    }
}
