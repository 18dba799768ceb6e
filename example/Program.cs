using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.GraphicsEngine.StandIn;
using De.Lantavo.Mailbox;

namespace De.DalnoVel.Example
{
    // Scans a raw RGB file as a one-page A4 colour job into a folder and writes its accounting line there.
    internal static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a timeout or for a scan that did not end in
            // UploadFinished, and 0 for success.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example.exe INPUT OUTDIR");
                return 2;
            }

            // Both paths are made absolute before they are stored in the job, so the stored names
            // do not depend on the current directory later.
            string input = Path.GetFullPath(args[0]);
            string folder = Path.GetFullPath(args[1]);
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(folder);

            // The job starts as WaitingForFileTransfer. FileName is the input name without
            // extension plus "_scan", so "plan.rgb" gives "plan_scan"; Main looks for that name
            // with ".raw" below.
            var jobFile = new LantavoJobFile
            {
                FileDetail = new LantavoFileDetail
                {
                    OriginalFileName = input,
                    FilePoolFileName = input,
                    PageDetails = { new LantavoRasterPageDetail { Size = new LantavoMillimeterSize { Width = 210, Height = 297 }, Resolution = new LantavoResolution(100) } }
                },
                ScanSetting = new LantavoScanSetting
                {
                    ScanStatus = LantavoProcessingStatuses.WaitingForFileTransfer,
                    ColorMode = LantavoColorMode.Color,
                    FileFormatOutputSetting = new LantavoFileFormatOutputSetting { DefaultExtension = "raw", GraphicsEngineIdentifier = "RAW" },
                    FileName = Path.GetFileNameWithoutExtension(input) + "_scan",
                    FileDestinationFolder = folder,
                    OutputResolution = 100
                }
            };
            var page = new LantavoJobPage();
            // This single area covers the whole 210 x 297 mm page, the same size as the page
            // detail above.
            page.JobAreas.Add(new LantavoJobArea { AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 210, 297) });
            jobFile.JobPages.Add(page);
            var jobItem = new LantavoJobItem { JobOwner = "example", JobType = LantavoJobTypes.Color3, LastSubmittedAt = DateTime.Now };
            jobItem.JobFiles.Add(jobFile);

            // The manager is disposed at the end of the block, after accounting has also run.
            using (var manager = new ScanJobManager(new LantavoGraphicsEngineStandIn()))
            {
                // Main does not rely on Scan having finished when it returns; completion is seen
                // only through Finished.
                manager.Scan(jobItem);
                // Wait returns false if neither end status was set within 30 seconds.
                if (!manager.Finished.Wait(TimeSpan.FromSeconds(30)))
                {
                    Console.WriteLine("Timed out");
                    return 1;
                }

                // The expected output name is the setting's FileName plus the DefaultExtension
                // "raw" given above.
                var result = new FileInfo(Path.Combine(folder, jobFile.ScanSetting.FileName + ".raw"));
                Console.WriteLine(result.Exists ? "Result: " + result.Name + ", " + result.Length + " bytes" : "Result: none");

                new AccountingLogManager(folder).DoScanAccounting(jobItem);
                // The log name is "STF", then the month abbreviation and two-digit year in
                // invariant culture, then ".Log". ReadLines throws if the file is absent, and Last
                // throws if the file is empty.
                string log = "STF" + DateTime.Now.ToString("MMMyy", CultureInfo.InvariantCulture) + ".Log";
                Console.WriteLine("Accounting (" + log + "): " + File.ReadLines(Path.Combine(folder, log)).Last());
                return jobFile.ScanSetting.ScanStatus == LantavoProcessingStatuses.UploadFinished ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// The base class drives the scan and calls the overrides below; this class adds console output
    /// and the Finished signal.
    /// </summary>
    internal sealed class ScanJobManager : LantavoScanJobManagerBase
    {
        public ScanJobManager(ILantavoGraphicsCoreCommandManager engine)
            : base(engine, new Providers())
        {
            // for the extracted ICC profile of colour scans and the engine logs
            GraphicsEngineDebugPath = Path.Combine(Path.GetTempPath(), "DalnoVelExample");
        }

        /// <summary>
        /// Starts unset. Nothing here resets it, so a second job on the same manager would find it
        /// already set.
        /// </summary>
        public ManualResetEventSlim Finished { get; } = new ManualResetEventSlim();

        public void Scan(LantavoJobItem jobItem)
        {
            AddJobItemForProcessing(jobItem);
        }

        /// <summary>
        /// The base call comes first so the status is stored before Finished releases Main, which
        /// then reads ScanStatus.
        /// </summary>
        protected override void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            base.SetScanStatus(jobFile, status);
            Console.WriteLine("Status: " + status);
            if (status == LantavoProcessingStatuses.UploadFinished || status == LantavoProcessingStatuses.ErrorWhileProcessing)
            {
                Finished.Set();
            }
        }

        /// <summary>
        /// mailboxId is ignored; output goes to the folder given, not to a mailbox.
        /// </summary>
        protected override LantavoMailboxUploadHelper GetMailboxUploadHelper(string folder, string fileName, LantavoFileFormatOutputSetting format, int mailboxId, bool increment)
        {
            return new LantavoMailboxUploadHelper(folder, fileName, format, increment);
        }

        /// <summary>
        /// Replaces any older file of the final name. File.Delete does nothing when the target is
        /// missing. Only an IOException counts as failure; other exceptions propagate before
        /// HandleUploadFinished is reached.
        /// </summary>
        protected override void HandleFileUpload(LantavoMailboxUploadHelper helper, LantavoJobFile jobFile)
        {
            bool success = true;
            try
            {
                string target = Path.Combine(jobFile.ScanSetting.FileDestinationFolder, helper.FinalFileNameWithExtension);
                File.Delete(target);
                File.Move(helper.TemporaryFullFilePath, target);
            }
            catch (IOException)
            {
                success = false;
            }

            HandleUploadFinished(jobFile, success);
        }
    }

    internal sealed class AccountingLogManager : LantavoAccountingLogManagerBase
    {
        public AccountingLogManager(string folder)
            : base(new Providers())
        {
            WorkingDirectory = folder;
            CurrentUnitSystem = LantavoUnitSystem.Metric;
        }

        protected override LantavoMailboxGroup GetMailBoxGroup(int mailboxId) => LantavoMailboxGroup.Local;
    }

    // no output presets, no users and no accounting tags
    internal sealed class Providers : ILantavoListEntryProvider<LantavoFileFormatOutputPreset>, ILantavoUserAccountingProvider
    {
        public IEnumerable<LantavoAccountingTag> Tags => Enumerable.Empty<LantavoAccountingTag>();

        public LantavoUser GetUserById(int userId) => null;
    }
}
