/*
 * Horizontal and vertical dpi; the constructor sets both to one value, and each can be changed on
 * its own later.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoResolution
    {
        public LantavoResolution(double dpi)
        {
            HorizontalDpi = dpi;
            VerticalDpi = dpi;
        }

        public double HorizontalDpi { get; set; }

        public double VerticalDpi { get; set; }
    }
}
