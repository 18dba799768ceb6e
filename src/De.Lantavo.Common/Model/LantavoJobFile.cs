/*
 * A job file: its details, an optional scan setting, its pages and its process status. The
 * constructor creates the pages collection with this file as owner. It also passes functions that
 * read and set a page's JobFile and that reach a file's JobPages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    public class LantavoJobFile
    {
        public LantavoJobFile()
        {
            // Created here because the lambdas need this; JobPages has only a private setter.
            JobPages = new LantavoChildCollection<LantavoJobFile, LantavoJobPage>(this, p => p.JobFile, (p, f) => p.JobFile = f, f => f.JobPages);
        }

        public long Id { get; set; }

        public LantavoJobItem JobItem { get; internal set; }

        public LantavoFileDetail FileDetail { get; set; } = new LantavoFileDetail();

        /// <summary>
        ///     Gets or sets the scan setting; null for a file that is not scanned.
        /// </summary>
        public LantavoScanSetting ScanSetting { get; set; }

        public LantavoChildCollection<LantavoJobFile, LantavoJobPage> JobPages { get; private set; }

        public LantavoProcessStatus ProcessStatus { get; set; }

        /// <summary>
        /// Reads through FileDetail, which starts non-null; if FileDetail is set to null, this
        /// throws.
        /// </summary>
        public string OriginalFileName
        {
            get { return FileDetail.OriginalFileName; }
        }

        public string DisplayName
        {
            // Keeps only the last path component, so a full path ending in plan.rgb gives
            // "plan.rgb".
            get { return Path.GetFileName(OriginalFileName); }
        }

        public IEnumerable<LantavoJobArea> AllJobAreas()
        {
            // Flattens the areas of all pages in page order. It is evaluated lazily, so it
            // reflects the pages present when it is enumerated.
            return JobPages.SelectMany(p => p.JobAreas);
        }
    }
}
