/*
 * Writes scan accounting records as quoted CSV lines appended to a monthly log file.
 * DoScanAccounting groups a job's scanned files by file name. JobFileToScanAccountingData turns
 * each group into one entry, using FillBaseAccountingDataEntry for the user and job fields and the
 * abstract GetMailBoxGroup for the destination. ScanToFileAccountingLine formats the entry and
 * WriteToScanAccountingFile appends it. Derived classes supply WorkingDirectory, CurrentUnitSystem
 * and the mailbox lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.DalnoVel {
  public abstract class LantavoAccountingLogManagerBase {
    protected LantavoUnitSystem CurrentUnitSystem { get; set; }
    /// <summary>
    /// Month number to the three-letter name used in log file names.
    /// </summary>
    protected Dictionary<int, string> MonthNames { get; private set; }
    private ILantavoUserAccountingProvider _userAccountingProvider;
    protected string WorkingDirectory { get; set; }

    /// <summary>
    /// Fixed destination codes in the CSV: one for copy jobs and one for jobs without a known
    /// mailbox group.
    /// </summary>
    private const string DESTINATION_LOCAL_STRING = "0";
    private const string DESTINATION_COPY_STRING = "5";

    protected LantavoAccountingLogManagerBase(ILantavoUserAccountingProvider userAccountingProvider) {
      if(userAccountingProvider == null) {
        throw new ArgumentNullException("userAccountingProvider");
      }
      _userAccountingProvider = userAccountingProvider;
      MonthNames = new Dictionary<int, string>() {
        { 1, "Jan" },
        { 2, "Feb" },
        { 3, "Mar" },
        { 4, "Apr" },
        { 5, "May" },
        { 6, "Jun" },
        { 7, "Jul" },
        { 8, "Aug" },
        { 9, "Sep" },
        { 10, "Oct" },
        { 11, "Nov" },
        { 12, "Dec" },
      };
    }

    /// <summary>
    /// Uses the provider's display name when the user id resolves, and otherwise the job owner.
    /// Only tag ids 1 and 2 are copied; values with unknown or other tags are ignored, and a later
    /// value for the same tag overwrites an earlier one.
    /// </summary>
    protected void FillBaseAccountingDataEntry(LantavoBaseAccountingDataEntry data, LantavoJobItem jobItem) {
      // Try finding a username
      var user = _userAccountingProvider.GetUserById(jobItem.AccountingSetting.UserId);

      data.UserName = user != null ? user.DisplayName : jobItem.JobOwner;

      foreach(var accountingItem in jobItem.AccountingSetting.AccountingValues) {
        var tag = _userAccountingProvider.Tags.FirstOrDefault(x => x.Id == accountingItem.TagId);
        if(tag == null) {
          continue;
        }

        switch(tag.Id) {
          case 1:
            // Jobnumber
            data.JobNumber = accountingItem.Value;
            break;
          case 2:
            //Job description
            data.Description = accountingItem.Value;
            break;
        }
      }

      data.StartedAt = jobItem.LastSubmittedAt;
      data.JobType = jobItem.JobType;

      // A job counts as colour if any of the Color2, Color3 or Color4 flags is set.
      data.IsColor = jobItem.JobType.HasAny(LantavoJobTypes.Color2 | LantavoJobTypes.Color3 | LantavoJobTypes.Color4);
      data.UnitSystem = CurrentUnitSystem;
    }

    protected static double AreaToUnitSystem(double area, LantavoUnitSystem unitSystem) {
      switch(unitSystem) {
        case LantavoUnitSystem.Metric:
          return area;
        case LantavoUnitSystem.English:
          // Converts square metres to square feet: 2 m² gives 21.5278.
          return area * 10.7639 /*ft°2*/;
        default:
          return area;
      }
    }

    protected abstract LantavoMailboxGroup GetMailBoxGroup(int mailboxId);

    /// <summary>
    /// Field order is fixed. Unsupported columns (signature, delivery, networked printing) are kept
    /// as empty fields in groups of three so that later columns keep their positions.
    /// </summary>
    private static string ScanToFileAccountingLine(LantavoScanAccountingDataEntry data) {
      var csvEntries = new List<string>();

      csvEntries.Add(data.FileName);
      csvEntries.Add(data.PageCount.ToString(CultureInfo.InvariantCulture));
      csvEntries.Add(data.IsColor ? "1" : "0");

      // Signature not supported
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);

      csvEntries.Add(data.UserName);
      csvEntries.Add(data.JobNumber);
      csvEntries.Add(data.Description);

      // Copy jobs always get the copy code. Otherwise the mailbox group's numeric value is written
      // shifted down by one, and Unknown falls back to the local code.
      if(data.JobType.HasAny(LantavoJobTypes.OutputTypeCopy)) {
        csvEntries.Add(DESTINATION_COPY_STRING);
      } else {
        if(data.Destination != LantavoMailboxGroup.Unknown) {
          csvEntries.Add(((int)data.Destination - 1).ToString(CultureInfo.InvariantCulture));
        } else {
          csvEntries.Add(DESTINATION_LOCAL_STRING);
        }
      }

      // Delivery not supported
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);

      // A size of zero or less and the area use the invariant culture. Area always has seven
      // decimals, so 0.06237 becomes 0.0623700.
      csvEntries.Add(data.FileSize > 0 ? data.FileSize.ToString(CultureInfo.InvariantCulture) : string.Empty);
      csvEntries.Add(AreaToUnitSystem(data.Area, data.UnitSystem).ToString("F7", CultureInfo.InvariantCulture));

      csvEntries.Add(data.FinishedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
      csvEntries.Add(data.FinishedAt.ToString("HH:mm:ss", CultureInfo.InvariantCulture));

      // Networked printing not supported
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);
      csvEntries.Add(string.Empty);

      // The unit system is written as M or E. Any other value is traced as an error and left
      // empty.
      switch(data.UnitSystem) {
        case LantavoUnitSystem.Metric:
          csvEntries.Add("M");
          break;
        case LantavoUnitSystem.English:
          csvEntries.Add("E");
          break;
        default:
          LantavoTracer.TraceError("Accounting of job with unit system {0}", data.UnitSystem);
          csvEntries.Add(string.Empty);
          break;
      }

      // Each field is wrapped in quotes with inner quotes doubled, so a"b becomes "a""b". A null
      // field becomes "".
      var escapedEntries = csvEntries.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x?.Replace("\"", "\"\"")));

      return String.Join(",", escapedEntries);
    }

    [LantavoTraceEntryExit]
    private void WriteToScanAccountingFile(LantavoScanAccountingDataEntry data) {
      var now = DateTime.Now;

      // Opens in append mode with a name built from the current month and the year modulo 100, for
      // example STFMar25.Log. A year ending in 05 gives STFMar5.Log because the remainder is not
      // zero-padded.
      using(var openFile = new StreamWriter(Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "STF{0}{1}.Log", MonthNames[now.Month], now.Year % 100)), true)) {
        if(data != null) {
          openFile.WriteLine(ScanToFileAccountingLine(data));
        }

        openFile.Flush();
      }
    }

    private LantavoScanAccountingDataEntry JobFileToScanAccountingData(IEnumerable<LantavoJobFile> jobFiles) {
      // All job files in the list must be different pages of the same file since we group by file name
      // Using the last of them to fill the basic data should be fine

      var jobFile = jobFiles.Last();
      var jobItem = jobFile.JobItem;
      var scanSetting = jobFile.ScanSetting;

      var data = new LantavoScanAccountingDataEntry();
      FillBaseAccountingDataEntry(data, jobItem);

      if(scanSetting.FinishedAt.HasValue) {
        data.FinishedAt = scanSetting.FinishedAt.Value;
      } else {
        data.FinishedAt = DateTime.Now;
      }

      // File name, size and destination are filled only when a result file was created. Otherwise
      // the name stays unset and the size field is written empty.
      if(!scanSetting.ScanStatus.HasFlag(LantavoProcessingStatuses.ResultFileNotCreated)) {
        // .tiff-Files should be saved as .tif in the accounting
        data.FileName = Path.ChangeExtension(Path.GetFileName(scanSetting.FileName), scanSetting.FileFormatOutputSetting.DefaultExtension);
        data.FileSize = scanSetting.ResultingFileSize;
        data.Destination = GetMailBoxGroup(scanSetting.FileMailboxId);
      }

      // Each job file in the group counts as one page.
      data.PageCount = jobFiles.Count();

      foreach(var jobFile2 in jobFiles) {
        foreach(var jobArea in jobFile2.AllJobAreas()) {
          /*Fläche in mm², eigentlich m²*/
          data.Area += jobArea.AbsoluteRectangle.Size.Area / 1000 / 1000;
        }
      }

      return data;
    }

    public void DoScanAccounting(LantavoJobItem jobItem) {
      if(jobItem == null) {
        throw new ArgumentNullException("jobItem");
      }

      // Files without a scan setting are skipped. Grouping by file name yields one accounting line
      // per output file, however many pages it has.
      foreach(var group in jobItem.JobFiles.Where(x => x.ScanSetting != null).GroupBy(x => x.ScanSetting.FileName)) {
        var data = JobFileToScanAccountingData(group);
        WriteToScanAccountingFile(data);
      }
    }
  }
}
