using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.GraphicsEngine.StandIn;
using De.Lantavo.Mailbox;
using Xunit;
using S = De.Lantavo.Common.Model.LantavoProcessingStatuses;

namespace De.DalnoVel.Tests
{
    public class ScanJobManagerTests : IDisposable
    {
        private static readonly byte[] Samples = { 10, 20, 30, 200, 210, 220 };
        /// <summary>
        /// The statuses a file is expected to pass, in this order, before upload.
        /// </summary>
        private static readonly S[] Started = { S.PendingForProcessing, S.ProcessingFile, S.ConvertingFile };
        /// <summary>
        /// Each test instance gets its own directory, which Dispose deletes with all it holds.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _out;
        private readonly LantavoGraphicsEngineStandIn _engine = new LantavoGraphicsEngineStandIn();

        public ScanJobManagerTests()
        {
            _out = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ScanJobUploadsTheEngineResultAsScanPdf()
        {
            var manager = new Manager(_engine);
            var file = ScanFile(1, Samples);

            // One file needs one final status; Run returns false if it does not come within 10
            // seconds.
            Assert.True(manager.Run(Job(file), 1));

            Assert.Equal(Started.Concat(new[] { S.UploadingFile, S.UploadFinished }), manager.StatusesOf(file));
            Assert.Equal(Samples, File.ReadAllBytes(Path.Combine(_out, "Scan.pdf")));
            Assert.Equal(Samples.Length, file.ScanSetting.ResultingFileSize);
        }

        [Fact]
        public void MultipageJobUploadsOneIncrementedFileWithBothPages()
        {
            // An existing Scan.pdf makes the incremented name Scan_0001.pdf the expected one.
            File.WriteAllText(Path.Combine(_out, "Scan.pdf"), "old");
            var manager = new Manager(_engine);
            var first = ScanFile(1, Samples);
            var second = ScanFile(2, new byte[] { 1, 2, 3 });
            foreach (var file in new[] { first, second })
            {
                file.ScanSetting.DoMultipage = true;
                file.ScanSetting.DoIncrementFileName = true;
            }

            Assert.True(manager.Run(Job(first, second), 2));

            // Only the first page passes ReadyToUploadFile; both pages then end as one file
            // appended in page order, beside the untouched old Scan.pdf.
            Assert.Equal(Started.Concat(new[] { S.ReadyToUploadFile, S.UploadingFile, S.UploadFinished }), manager.StatusesOf(first));
            Assert.Equal(Started.Concat(new[] { S.UploadingFile, S.UploadFinished }), manager.StatusesOf(second));
            Assert.Equal(2, Directory.GetFiles(_out).Length);
            Assert.Equal(Samples.Concat(new byte[] { 1, 2, 3 }), File.ReadAllBytes(Path.Combine(_out, "Scan_0001.pdf")));
        }

        [Fact]
        public void AdaptiveColourScanRunsHistogramFirstAndStoresLogs()
        {
            // With a debug path set, the engine logs are expected there under names built from the
            // file name, the raw file and the outcome.
            var manager = new Manager(_engine) { DebugPath = _dir };
            var file = ScanFile(1, Samples, LantavoColorMode.Color);
            var points = file.ScanSetting.FilterChainColor.BlackWhitePoint;
            points.BlackPoint.IsAdaptive = points.WhitePoint.IsAdaptive = true;
            file.ScanSetting.Rotation = LantavoRotation.Auto;

            Assert.True(manager.Run(Job(file), 1));

            string log = Path.Combine(_dir, "Scan page1.raw (success).txt");
            string histogramLog = Path.Combine(_dir, "Scan Histogram page1.raw (success).txt");
            // The logs may appear after the final status, so the test waits for them up to 10
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.Exists(histogramLog), 10000));
            string text = File.ReadAllText(log);
            Assert.Contains("/blackpoint=(20 20 20) /whitepoint=(210 210 210)", text);
            Assert.Contains("/rotate=(/rotation=Rotation0Backward)", text);
        }

        [Fact]
        public void FailingFilesEndInErrorAndTheNextFileStillRuns()
        {
            var manager = new Manager(_engine);
            // No raw file and an adaptive white point, so the histogram input is missing too.
            var missingPreScan = ScanFile(2, null, LantavoColorMode.GrayScale);
            missingPreScan.ScanSetting.FilterChainMono.BlackWhitePoint.WhitePoint.IsAdaptive = true;
            var files = new[] { ScanFile(1, null), missingPreScan, ScanFile(3, Samples, LantavoColorMode.Color), ScanFile(4, Samples) };

            Assert.True(manager.Run(Job(files), 4));

            // The first three files are expected to end in error and the fourth still uploads, so
            // one failure does not stop the files after it.
            Assert.Equal(new[] { S.ErrorWhileProcessing, S.ErrorWhileProcessing, S.ErrorWhileProcessing, S.UploadFinished }, files.Select(f => f.ScanSetting.ScanStatus).ToArray());
            Assert.Equal(Samples, File.ReadAllBytes(Path.Combine(_out, "Scan.pdf")));
        }

        [Fact]
        public void EngineEventsAfterDisposeChangeNothing()
        {
            Manager manager = null;
            var raised = new ManualResetEventSlim();
            // Added before the manager exists, so this handler runs first and disposes the manager
            // ahead of the manager's own handler; manager is read when the event fires, by which
            // time it is set.
            _engine.ExecutingCommandFinished += (s, e) => manager.Dispose();
            manager = new Manager(_engine);
            _engine.ExecutingCommandFinished += (s, e) => raised.Set();
            var file = ScanFile(1, Samples);

            // Zero finals: only queuing is awaited, as no final status is expected.
            Assert.True(manager.Run(Job(file), 0));

            Assert.True(raised.Wait(10000));
            // After disposal the finished event must leave the status at ConvertingFile and write
            // no output.
            Assert.Equal(S.ConvertingFile, file.ScanSetting.ScanStatus);
            Assert.Empty(Directory.GetFiles(_out));
        }

        private LantavoJobFile ScanFile(long id, byte[] samples, LantavoColorMode mode = LantavoColorMode.Bitonal)
        {
            var file = new LantavoJobFile
            {
                Id = id,
                ScanSetting = new LantavoScanSetting
                {
                    ScanStatus = S.WaitingForFileTransfer,
                    ColorMode = mode,
                    FilterChainColor = new LantavoScanFilterChainColor(),
                    FilterChainMono = new LantavoScanFilterChainMono(),
                    FileFormatOutputSetting = new LantavoFileFormatOutputSetting { DefaultExtension = "pdf" },
                    FileDestinationFolder = _out,
                    FileName = "Scan"
                }
            };
            // Pool and original name point at the same raw file, named after the id.
            file.FileDetail.FilePoolFileName = file.FileDetail.OriginalFileName = Path.Combine(_dir, "page" + id + ".raw");
            if (samples != null)
            {
                File.WriteAllBytes(file.FileDetail.FilePoolFileName, samples);
            }

            // One raster page detail at resolution 100, and one page with one area.
            file.FileDetail.PageDetails.Add(new LantavoRasterPageDetail { Resolution = new LantavoResolution(100) });
            var page = new LantavoJobPage();
            page.JobAreas.Add(new LantavoJobArea());
            file.JobPages.Add(page);
            return file;
        }

        private static LantavoJobItem Job(params LantavoJobFile[] files)
        {
            var item = new LantavoJobItem();
            foreach (var file in files)
            {
                item.JobFiles.Add(file);
            }

            return item;
        }

        private sealed class Presets : ILantavoListEntryProvider<LantavoFileFormatOutputPreset>
        {
        }

        private sealed class Manager : LantavoScanJobManagerBase
        {
            private readonly ConcurrentQueue<Tuple<LantavoJobFile, S>> _changes = new ConcurrentQueue<Tuple<LantavoJobFile, S>>();
            private readonly SemaphoreSlim _finals = new SemaphoreSlim(0);

            public Manager(ILantavoGraphicsCoreCommandManager engine)
                : base(engine, new Presets())
            {
            }

            public string DebugPath
            {
                set { GraphicsEngineDebugPath = value; }
            }

            public bool Run(LantavoJobItem jobItem, int finals)
            {
                // All stops at the first wait that times out, and Run then returns false.
                return AddJobItemForProcessing(jobItem) && Enumerable.Range(0, finals).All(i => _finals.Wait(10000));
            }

            public IEnumerable<S> StatusesOf(LantavoJobFile jobFile)
            {
                return _changes.Where(c => c.Item1 == jobFile).Select(c => c.Item2);
            }

            protected override LantavoMailboxUploadHelper GetMailboxUploadHelper(string folder, string name, LantavoFileFormatOutputSetting format, int mailboxId, bool increment)
            {
                // The mailbox id is ignored; the helper gets only the folder, name, format and
                // increment flag.
                return new LantavoMailboxUploadHelper(folder, name, format, increment);
            }

            protected override void HandleFileUpload(LantavoMailboxUploadHelper helper, LantavoJobFile jobFile)
            {
                string target = Path.Combine(jobFile.ScanSetting.FileDestinationFolder, helper.FinalFileNameWithExtension);
                // The upload fails rather than overwrite an existing file.
                bool success = !File.Exists(target);
                if (success)
                {
                    File.Move(helper.TemporaryFullFilePath, target);
                }

                HandleUploadFinished(jobFile, success);
            }

            protected override void SetScanStatus(LantavoJobFile jobFile, S status)
            {
                // The base status is set before the change is recorded and a final one released,
                // so a waiter sees the status already set.
                base.SetScanStatus(jobFile, status);
                _changes.Enqueue(Tuple.Create(jobFile, status));

                // UploadFinished and ErrorWhileProcessing are the final statuses that Run counts.
                if (status == S.UploadFinished || status == S.ErrorWhileProcessing)
                {
                    _finals.Release();
                }
            }
        }
    }
}
