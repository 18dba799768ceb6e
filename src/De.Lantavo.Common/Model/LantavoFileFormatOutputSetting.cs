/*
 * Holds the output extension and the engine identifier. It also maps a colour mode to a filter
 * chain colour space, and that colour space to an engine parameter.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFileFormatOutputSetting
    {
        public string DefaultExtension { get; set; }

        public string GraphicsEngineIdentifier { get; set; }

        public static LantavoFilterChainColorSpace Convert(LantavoColorMode colorMode)
        {
            switch (colorMode)
            {
                case LantavoColorMode.Bitonal:
                    return LantavoFilterChainColorSpace.BitMonochrome;
                case LantavoColorMode.GrayScale:
                    return LantavoFilterChainColorSpace.GreyScale;
                // Any other mode, including ColorRgb and its alias Color, maps to RGBA.
                default:
                    return LantavoFilterChainColorSpace.RGBA;
            }
        }

        /// <summary>
        ///     Gets the graphics engine's output colour parameter.
        /// </summary>
        public string GetGraphicsEngineParameter(LantavoFilterChainColorSpace colorSpace)
        {
            // Appends the enum name, so RGBA gives "/colorspace=RGBA".
            return "/colorspace=" + colorSpace;
        }
    }
}
