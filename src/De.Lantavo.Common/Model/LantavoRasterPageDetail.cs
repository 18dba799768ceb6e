/*
 * Page detail for raster pages that adds resolution, color mode and bits per sample; Resolution
 * starts null.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoRasterPageDetail : LantavoPageDetail
    {
        public LantavoResolution Resolution { get; set; }

        public LantavoColorMode ColorMode { get; set; }

        public int BitsPerSample { get; set; }
    }
}
