/*
 * Builds setup strings for the graphics engine. Each public method fills one fixed template with
 * string.Format under the invariant culture, so decimals always use a dot whatever the machine's
 * locale. Optional parts such as ICC file names are left out entirely when null or empty. Both ICC
 * methods share one private builder and differ only in the default profile and the target color
 * space. Enum values are written as their member names, so renaming a member changes the text sent
 * to the engine.
 */
using System;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Builds the graphics engine's setup strings, "/name=(/key=value ...)".</summary>
    public static class LantavoGraphicsEngineParameterConverter
    {
        public static string GetGraphicsEngineSetupReadDitheredFile(string file, LantavoMillimeterRectangle area, LantavoResolution resolution, string iccProfileFileName)
        {
            // With area left 10, top 20, width 100.5 and height 50 at 300 dpi and no ICC file,
            // this gives /read=(/file="a.tif" /left=10 /top=20 /width=100.5 /height=50 /x_dpi=300
            // /y_dpi=300).
            return string.Format(
                CultureInfo.InvariantCulture,
                "/read=(/file=\"{0}\" /left={1} /top={2} /width={3} /height={4} /x_dpi={5} /y_dpi={6}{7})",
                file, area.Left, area.Top, area.Size.Width, area.Size.Height, resolution.HorizontalDpi, resolution.VerticalDpi,
                string.IsNullOrEmpty(iccProfileFileName) ? string.Empty : " /icc_extract=\"" + iccProfileFileName + "\"");
        }

        public static string GetGraphicsEngineSetupWriteFile(string file, string engineIdentifier, string formatParameter, bool append, string iccProfileFileName)
        {
            // append is written as 1 or 0, and formatParameter is added with a leading space only
            // when it is not empty.
            return string.Format(
                CultureInfo.InvariantCulture,
                "/write=(/file=\"{0}\" /append={1} /format={2}{3}{4})",
                file, append ? 1 : 0, engineIdentifier,
                string.IsNullOrEmpty(formatParameter) ? string.Empty : " " + formatParameter,
                string.IsNullOrEmpty(iccProfileFileName) ? string.Empty : " /icc=\"" + iccProfileFileName + "\"");
        }

        public static string GetGraphicsEngineSetupFilterChain(LantavoFilterChain filterChain, LantavoFilterChainColorSpace colorSpace)
        {
            // The color space is written as its enum name, and each point goes through GetPoint.
            return string.Format(
                CultureInfo.InvariantCulture,
                "/filter=(/colorspace={0} /blackpoint={1} /whitepoint={2})",
                colorSpace, GetPoint(filterChain.BlackWhitePoint.BlackPoint), GetPoint(filterChain.BlackWhitePoint.WhitePoint));
        }

        public static string GetGraphicsEngineSetupRotate(LantavoRotation rotation)
        {
            return "/rotate=(/rotation=" + rotation + ")";
        }

        public static string GetIccParameterForPostscript(LantavoColorManagementColorSpace colorSpace, LantavoIccSetting iccSetting, bool fixShowpageProblem, bool doubleBuffer, string profileName, LantavoColorManagementColorSpace targetColorSpace, ILantavoColorProfileProvider colorProfileProvider)
        {
            return GetIccParameter(colorSpace, iccSetting, fixShowpageProblem, doubleBuffer, profileName, targetColorSpace, colorProfileProvider);
        }

        public static string GetIccParameterForRaster(LantavoColorManagementColorSpace colorSpace, LantavoIccSetting iccSetting, bool fixShowpageProblem, bool doubleBuffer, ILantavoColorProfileProvider colorProfileProvider)
        {
            // Raster has no default profile name and always targets Lab.
            return GetIccParameter(colorSpace, iccSetting, fixShowpageProblem, doubleBuffer, null, LantavoColorManagementColorSpace.Lab, colorProfileProvider);
        }

        private static string GetPoint(LantavoFilterPoint point)
        {
            // A null point counts as adaptive too.
            if (point == null || point.IsAdaptive)
            {
                return "adaptive";
            }

            // Negative values are dropped: 10, -1 and 5 give (10 5), and three negatives give ().
            var values = new[] { point.Value.Value0, point.Value.Value1, point.Value.Value2 }.Where(v => v >= 0);
            return "(" + string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")";
        }

        // The input profile is the setting's RGB input profile, else the given default profile.
        private static string GetIccParameter(LantavoColorManagementColorSpace colorSpace, LantavoIccSetting iccSetting, bool fixShowpageProblem, bool doubleBuffer, string profileName, LantavoColorManagementColorSpace targetColorSpace, ILantavoColorProfileProvider colorProfileProvider)
        {
            string inputProfile = iccSetting != null && !string.IsNullOrEmpty(iccSetting.RgbInputProfile) ? iccSetting.RgbInputProfile : profileName;
            // The provider is asked only when a name exists; otherwise /input is written as empty
            // quotes and the provider is not called.
            string inputPath = string.IsNullOrEmpty(inputProfile) ? string.Empty : colorProfileProvider.GetProfilePath(inputProfile);

            return string.Format(
                CultureInfo.InvariantCulture,
                "/icc=(/colorspace={0} /input=\"{1}\" /target={2} /fix_showpage={3} /double_buffer={4})",
                colorSpace, inputPath, targetColorSpace, fixShowpageProblem ? 1 : 0, doubleBuffer ? 1 : 0);
        }
    }
}
