/*
 * Holds one job: its id, owner, type flags, last submission time, an accounting setting created
 * with the item, and a collection of job files wired with accessors for each file's link back to
 * this item. JobPages flattens the pages of all those files.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    public class LantavoJobItem
    {
        public LantavoJobItem()
        {
            JobFiles = new LantavoChildCollection<LantavoJobItem, LantavoJobFile>(this, f => f.JobItem, (f, p) => f.JobItem = p, p => p.JobFiles);
        }

        public long Id { get; set; }

        public string JobOwner { get; set; }

        public LantavoJobTypes JobType { get; set; }

        public DateTime LastSubmittedAt { get; set; }

        public LantavoAccountingSetting AccountingSetting { get; set; } = new LantavoAccountingSetting();

        public LantavoChildCollection<LantavoJobItem, LantavoJobFile> JobFiles { get; private set; }

        /// <summary>
        ///     Gets the pages of all job files in order.
        /// </summary>
        public List<LantavoJobPage> JobPages
        {
            // Builds a new list on each read, so adding to or removing from it changes no file.
            get { return JobFiles.SelectMany(f => f.JobPages).ToList(); }
        }
    }
}
