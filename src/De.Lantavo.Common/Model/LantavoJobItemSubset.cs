/*
 * Copies from a job item its id, its owner and the first accounting values tagged 1 and 2 into
 * read-only properties, so later changes to the job item don't show here.
 */
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    ///     The data of a job item that placeholders and events need.
    /// </summary>
    public class LantavoJobItemSubset
    {
        public LantavoJobItemSubset(LantavoJobItem jobItem)
        {
            Id = jobItem.Id;
            JobOwner = jobItem.JobOwner;
            // Yields null when no value carries that tag.
            AccountingProject = jobItem.AccountingSetting.AccountingValues.Where(v => v.TagId == 1).Select(v => v.Value).FirstOrDefault();
            AccountingDepartment = jobItem.AccountingSetting.AccountingValues.Where(v => v.TagId == 2).Select(v => v.Value).FirstOrDefault();
        }

        public long Id { get; private set; }

        public string JobOwner { get; private set; }

        public string AccountingProject { get; private set; }

        public string AccountingDepartment { get; private set; }
    }
}
