/*
 * Names, type and format strings of one job file. PageDetails starts as an empty list for callers
 * to fill; the example adds one raster page.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoFileDetail
    {
        public string OriginalFileName { get; set; }

        public string DownloadFilePath { get; set; }

        public string FilePoolFileName { get; set; }

        public string FileType { get; set; }

        public string ImageDataFormat { get; set; }

        public IList<LantavoPageDetail> PageDetails { get; set; } = new List<LantavoPageDetail>();
    }
}
