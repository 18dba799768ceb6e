/*
 * Models one page of a job file: its index, page detail, status and a collection of areas wired
 * back to the page. Only code in the same assembly can set the file link.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoJobPage
    {
        public LantavoJobPage()
        {
            JobAreas = new LantavoChildCollection<LantavoJobPage, LantavoJobArea>(this, a => a.JobPage, (a, p) => a.JobPage = p, p => p.JobAreas);
        }

        public LantavoJobFile JobFile { get; internal set; }

        public int PageIndex { get; set; }

        public LantavoPageDetail PageDetail { get; set; }

        public LantavoChildCollection<LantavoJobPage, LantavoJobArea> JobAreas { get; private set; }

        public LantavoProcessStatus ProcessStatus { get; set; }

        /// <summary>
        ///     Inactive when the page or its job file is set inactive, else active.
        /// </summary>
        public LantavoProcessStatus CalculateUnitaryActiveRecursively()
        {
            // A missing job file counts as active, so a page without a file is inactive only by
            // its own status.
            if (ProcessStatus == LantavoProcessStatus.Inactive || (JobFile != null && JobFile.ProcessStatus == LantavoProcessStatus.Inactive))
            {
                return LantavoProcessStatus.Inactive;
            }

            return LantavoProcessStatus.Active;
        }
    }
}
