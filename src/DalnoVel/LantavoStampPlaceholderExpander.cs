/*
 * Expands stamp placeholders for a single job page, adding a file name and a one-based page number
 * on top of the entries filled by the base expander. For email-to-myself or copy-to-print jobs,
 * the file name comes from the original file and the page number counts only active pages. For
 * other jobs, the name comes from a non-virtual scan setting plus the output format's default
 * extension, and the page number is the position among all pages.
 */
using System;
using System.IO;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.DalnoVel
{
    public class LantavoStampPlaceholderExpander : LantavoBasePlaceholderExpander
    {
        /// <exception cref="ArgumentNullException">
        ///     jobPage
        /// </exception>
        public LantavoStampPlaceholderExpander(ILantavoTarget printer, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage, LantavoScanCounter scanCounter, System.Globalization.CultureInfo currentCulture) : base(printer, networkSetting, jobPage == null ? null : new LantavoJobItemSubset(jobPage.JobFile.JobItem), scanCounter, currentCulture)
        {
            // The base constructor has already run at this point and received a null subset when
            // jobPage is null, so this check throws only afterwards.
            if (jobPage == null) throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName<LantavoJobPage>(() => jobPage));
            _jobPage = jobPage;
        }

        protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            base.FillPlaceholderExpansion(dateTimeNow);
            
            if (_jobPage == null) return;

            LantavoJobFile jobFile = _jobPage.JobFile;
            LantavoJobItem jobItem = jobFile.JobItem;

            if (jobItem.JobType.HasAny(LantavoJobTypes.EmailToMyself | LantavoJobTypes.CopyToPrint))
            {
                string fileName = string.Empty;
                try
                {
                    // If GetFileName rejects the name with ArgumentException, the raw original
                    // name is stamped instead.
                    fileName = Path.GetFileName(jobFile.FileDetail.OriginalFileName);
                }
                catch (ArgumentException)
                {
                    fileName = jobFile.FileDetail.OriginalFileName;
                }
                ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = fileName;
                // Only active pages are counted. With active pages A and C, page C stamps as 2. If
                // this page is not active, IndexOf gives -1 and the stamp reads 0.
                ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_PageNumber_Name] = (jobItem.JobPages.Where(x => x.CalculateUnitaryActiveRecursively() == LantavoProcessStatus.Active).ToList().IndexOf(_jobPage) + 1).ToString(CurrentCulture);
            }
            else
            {
                // A missing or virtual scan setting leaves any earlier file name entry untouched.
                if (jobFile.ScanSetting != null &&
                    jobFile.ScanSetting.ScanStatus != LantavoProcessingStatuses.Virtual)
                {
                    string fileName = jobFile.ScanSetting.FileName;

                    LantavoFileFormatOutputSetting fileFormatOutputSetting =
                        jobFile.ScanSetting.FileFormatOutputSetting;

                    if (fileFormatOutputSetting != null)
                    {
                        // For example, name "Scan01" with default extension "pdf" gives
                        // "Scan01.pdf". A null format setting keeps the bare name.
                        fileName = fileName + "." + fileFormatOutputSetting.DefaultExtension;
                    }

                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = fileName;
                }
                // Here inactive pages still count, so the third page in the list stamps as 3
                // whatever its status.
                ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_PageNumber_Name] = (jobItem.JobPages.IndexOf(_jobPage) + 1).ToString(CurrentCulture);
            }
        }

        /// <summary>
        /// Assigned only in the constructor and non-null once construction succeeds.
        /// </summary>
        private LantavoJobPage _jobPage;
    }
}
