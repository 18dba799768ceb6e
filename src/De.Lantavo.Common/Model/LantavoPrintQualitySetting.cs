/*
 * Groups the color management color space with an ICC setting and one filter chain each for RGB,
 * gray and Lab. The setting and all three chains are created when the object is built.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPrintQualitySetting
    {
        public LantavoColorManagementColorSpace ColorManagementColorSpace { get; set; }

        public LantavoIccSetting IccSetting { get; set; } = new LantavoIccSetting();

        public LantavoPrintFilterChainRgb FilterChainRgb { get; set; } = new LantavoPrintFilterChainRgb();

        public LantavoPrintFilterChainGray FilterChainGray { get; set; } = new LantavoPrintFilterChainGray();

        public LantavoPrintFilterChainLab FilterChainLab { get; set; } = new LantavoPrintFilterChainLab();
    }
}
