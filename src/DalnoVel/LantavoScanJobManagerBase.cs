/*
 * Queues the scan job files of a job item and drives them one at a time through the graphics
 * engine command manager, then hands the converted temporary file to a subclass for mailbox
 * upload. AddJobItemForProcessing puts files into a pending list and triggers an execution helper,
 * whose worker starts only the first pending file, either directly as a conversion or after a
 * histogram pre-scan. The engine's finished and error events come back through
 * HandleGraphicsEngineFinished. SetScanStatusFinal removes a file from the list and re-triggers
 * the helper, which is how the queue advances. Multipage items share one upload helper and one
 * temporary output file, keyed by the item's last scan file.
 */
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Mailbox;
using Ninject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace De.DalnoVel
{
    /// <summary>
    /// Base for scan job managers; subclasses supply the mailbox upload helper and the upload
    /// itself, and may add stamp, demo stamp and edge setup strings.
    /// </summary>
    public abstract class LantavoScanJobManagerBase : IDisposable
    {
        /// <summary>
        /// Source of the finished and error events and the target of every histogram and conversion
        /// command built here.
        /// </summary>
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        private readonly ILantavoListEntryProvider<LantavoFileFormatOutputPreset> _outputFileTypeProvider;

        // single, non-thread safe list, cannot use 'LockedList', because lock              
        // must be used not only for writing access, but also for reading access:
        // first 'Exists' must be called (reading access)
        // second 'Remove' must be called.
        private readonly List<LantavoJobFile> _pendingJobFiles;
        /// <summary>
        /// Guards every read and write of _pendingJobFiles; it is disposed in Dispose, so no list
        /// access may happen after that.
        /// </summary>
        private readonly ReaderWriterLockSlim _pendingJobFilesLock;

        /// <summary>
        /// Per-conversion temporary ICC profile path, or empty; it is set when a color conversion
        /// is built and deleted once that conversion's EngineCall reports back.
        /// </summary>
        private string _extractedIccProfileFileName;
        /// <summary>
        /// Runs ProcessScanJobsViaExecutionHelper; triggered after adds, after each final status
        /// and on unexpected engine results.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorProcessScanJobs;
        /// <summary>
        /// Checked by both engine event handlers so that late events after Dispose are only traced.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Maps the id of the job file that owns an upload (the last scan file for multipage items)
        /// to its upload helper; entries are removed when the upload starts or is discarded.
        /// </summary>
        private readonly Dictionary<long, LantavoMailboxUploadHelper> _dictionaryJobFileIdToMailboxHelper = new Dictionary<long, LantavoMailboxUploadHelper>();

        /// <summary>
        /// Folder for the extracted ICC profile files and the moved engine log files; if empty,
        /// StoreGffLogFile skips copying logs.
        /// </summary>
        protected string GraphicsEngineDebugPath
        {
            get;
            set;
        }

        /// <summary>
        /// Rejects null dependencies, subscribes to the engine's finished and error events and
        /// creates the executor whose worker is ProcessScanJobsViaExecutionHelper.
        /// </summary>
        [LantavoTraceEntryExit]
        [Inject]
        protected LantavoScanJobManagerBase(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager, ILantavoListEntryProvider<LantavoFileFormatOutputPreset> outputFileTypeProvider)
        {
            if (graphicsCoreCommandManager == null)
            {
                throw new ArgumentNullException("graphicsCoreCommandManager");
            }

            if (outputFileTypeProvider == null)
            {
                throw new ArgumentNullException("outputFileTypeProvider");
            }

            _outputFileTypeProvider = outputFileTypeProvider;

            _graphicsCoreCommandManager = graphicsCoreCommandManager;
            _pendingJobFiles = new List<LantavoJobFile>();
            _pendingJobFilesLock = new ReaderWriterLockSlim();
            _extractedIccProfileFileName = string.Empty;

            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;

            // The synchronous queue step is wrapped as a task-returning function so the execution
            // helper can run it.
            _executorProcessScanJobs = new LantavoTaskExecutionHelper("ScanJobManagerBase-ProcessScanJobs").SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(ProcessScanJobsViaExecutionHelper));
        }

        /// <summary>
        /// Returning null makes PrepareFileUpload mark the job file as ErrorWhileProcessing, which
        /// removes it from the queue.
        /// </summary>
        protected abstract LantavoMailboxUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName);

        /// <summary>
        /// Called once per upload, after every related scan file has been set to UploadingFile and
        /// the resulting file size has been recorded.
        /// </summary>
        protected abstract void HandleFileUpload(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobFile jobFile);

        /// <summary>
        /// Standard dispose pattern: managed cleanup runs only when disposing is true, and only
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_pendingJobFilesLock != null)
                    {
                        try
                        {
                            _pendingJobFilesLock.Dispose();
                        }
                        catch (Exception x)
                        {
                            LantavoTracer.TraceException(x);
                        }
                    }

                    if (_graphicsCoreCommandManager != null)
                    {
                        // Unsubscribing stops further callbacks into this instance; events that
                        // are already running see _disposed and return.
                        _graphicsCoreCommandManager.ExecutingCommandFinished -= GraphicsCoreCommandManager_ExecutingCommandFinished;
                        _graphicsCoreCommandManager.ExecutingCommandError -= GraphicsCoreCommandManager_ExecutingCommandError;
                    }

                    // Deletes an ICC profile file left behind by a conversion that never reported
                    // back.
                    CleanupExtractedIccProfileFile();
                }

                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Null-safe status setter and the single point that every status change in this class
        /// passes through, so overrides see all of them.
        /// </summary>
        protected virtual void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            if (jobFile != null)
            {
                jobFile.ScanSetting.ScanStatus = status;
            }
        }

        /// <summary>
        /// Starts the helper's run without waiting for it, so callers such as event handlers are
        /// not blocked; a null helper is ignored.
        /// </summary>
        protected static void TriggerTask(LantavoTaskExecutionHelper helper)
        {
            if (helper != null)
            {
                helper.RunAsync().WaitNot(helper.Name);
            }
        }

        /// <summary>
        /// The size is stored before the status, so anything reacting to the new status already
        /// sees the size.
        /// </summary>
        protected virtual void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize)
        {
            if (jobFile != null)
            {
                jobFile.ScanSetting.ResultingFileSize = fileSize;
                SetScanStatus(jobFile, status);
            }
        }

        /// <summary>
        /// Maps success to UploadFinished and failure to ErrorWhileProcessing. For multipage items,
        /// every scan file of the item gets the final status, and each is removed from the queue.
        /// Each of these also triggers the executor again.
        /// </summary>
        protected virtual void HandleUploadFinished(LantavoJobFile jobFile, bool success)
        {
            if (jobFile != null)
            {
                LantavoProcessingStatuses finalStatus = success
                    ? LantavoProcessingStatuses.UploadFinished
                    : LantavoProcessingStatuses.ErrorWhileProcessing;

                if (jobFile.ScanSetting.DoMultipage)
                {
                    foreach (var scanJobFile in FilterJobFilesForScanProcessing(jobFile.JobItem))
                    {
                        SetScanStatusFinal(scanJobFile, finalStatus);
                    }
                }
                else
                {
                    SetScanStatusFinal(jobFile, finalStatus);
                }
            }
        }

        /// <summary>
        /// Hook for the stamp part of the output setup; the empty default adds nothing to the
        /// concatenated setup string.
        /// </summary>
        protected virtual string GetStampSetup(LantavoJobPage jobPage, string finalFileNameWithExtension, LantavoMillimeterSize size)
        {
            return string.Empty;
        }

        /// <summary>
        /// Hook for the demo stamp part of the output setup; empty adds nothing.
        /// </summary>
        protected virtual string GetDemoStampSetup(LantavoJobFile jobFile)
        {
            return string.Empty;
        }

        /// <summary>
        /// Hook for the leading/trailing edge part of the output setup; empty adds nothing.
        /// </summary>
        protected virtual string GetLeadingTrailingEdgeSetup(LantavoJobFile jobFile)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the resolution of the file's only raster page, falling back to 72 dpi. Example:
        /// two page details make Single throw InvalidOperationException, so the result is 72 and
        /// the trace reports 2 pages. A null job file or a non-raster page also gives 72.
        /// </summary>
        protected static LantavoResolution GetDitheringResolution(LantavoJobFile jobFile)
        {
            LantavoResolution resolution = null;
            LantavoRasterPageDetail rasterPageDetail = null;

            try
            {
                if (jobFile != null)
                {
                    rasterPageDetail = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;
                }

                if (rasterPageDetail != null)
                {
                    resolution = rasterPageDetail.Resolution;
                }
                else
                {
                    resolution = new LantavoResolution(72);
                    LantavoTracer.TraceThisCannotHappen("Scan job containing non-raster image.");
                }
            }
            catch (InvalidOperationException)
            {
                resolution = new LantavoResolution(72);
                LantavoTracer.TraceThisCannotHappen("Scan job contains file with {0} pages instead of 1 page.",
                    jobFile == null ? 0 : jobFile.FileDetail.PageDetails.Count);
            }

            return resolution;
        }

        /// <summary>
        /// True only when the pending list is empty, so a new job is accepted only after every
        /// queued file has reached a final status, including the upload of the last file.
        /// </summary>
        protected bool CanAcceptScanJob()
        {
            bool retVal = false;

            _pendingJobFilesLock.EnterReadLock();
            try
            {
                retVal = !_pendingJobFiles.Any();
            }
            finally
            {
                _pendingJobFilesLock.ExitReadLock();
            }

            return retVal;
        }

        /// <summary>
        /// Called by the worker when the queue is empty; the default does nothing.
        /// </summary>
        protected virtual void TriggerRequestNewJob()
        {
        }

        /// <summary>
        /// Queues the scan files of the item that are still WaitingForFileTransfer and returns
        /// whether any were queued; a null item returns false. Example: an item with three scan
        /// files, one already PendingForProcessing, queues two. Re-adding the same item skips files
        /// whose status has already moved on.
        /// </summary>
        protected bool AddJobItemForProcessing(LantavoJobItem jobItem)
        {
            bool retVal = false;

            if (jobItem != null)
            {
                LantavoTracer.TraceInfo("Starting to add job {0} for processing", jobItem.Id);

                // ToList is needed because the filter is lazy and checks the status. The loop
                // below changes that status, so re-enumerating the query would yield nothing.
                var jobFilesList = FilterJobFilesForScanProcessing(jobItem)
                                          .Where(jf => jf.ScanSetting.ScanStatus == LantavoProcessingStatuses.WaitingForFileTransfer).ToList();

                foreach (var scanJobFile in jobFilesList)
                {
                    SetScanStatus(scanJobFile, LantavoProcessingStatuses.PendingForProcessing);
                }

                // Statuses are set before the files enter the list, so the worker never finds a
                // queued file still in WaitingForFileTransfer.
                _pendingJobFilesLock.EnterWriteLock();
                try
                {
                    _pendingJobFiles.AddRange(jobFilesList);
                }
                finally
                {
                    _pendingJobFilesLock.ExitWriteLock();
                }

                retVal = jobFilesList.Any();
                if (retVal)
                {
                    LantavoTracer.TraceInfo("Added {0} job files to scan processing queue", jobFilesList.Count);
                    TriggerTask(_executorProcessScanJobs);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Progress callback passed with each command: the first progress report moves a file from
        /// ProcessingFile to ConvertingFile. Exceptions are only traced so that they never reach
        /// the engine.
        /// </summary>
        private void CommandManagerProgressChanged(object sender, LantavoExecutingCommandProgressEventArgs e)
        {
            try
            {
                var jobFile = e.Command.CommandParameter.Tag as LantavoJobFile;
                if (jobFile != null && jobFile.ScanSetting.ScanStatus == LantavoProcessingStatuses.ProcessingFile)
                {
                    SetScanStatus(jobFile, LantavoProcessingStatuses.ConvertingFile);
                }
            }
            catch (Exception x)
            {
                LantavoTracer.TraceExceptionMessageAndType(x);
            }
        }

        /// <summary>
        /// Success path of the engine; exceptions are traced and never rethrown into the engine's
        /// event raising.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                HandleGraphicsEngineFinished(e, true);
            }
            catch (Exception x)
            {
                LantavoTracer.TraceExceptionMessageAndType(x);
            }
        }

        /// <summary>
        /// Failure path of the engine; it is handled exactly like success but with success set to
        /// false.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                HandleGraphicsEngineFinished(e, false);
            }
            catch (Exception x)
            {
                LantavoTracer.TraceExceptionMessageAndType(x);
            }
        }

        /// <summary>
        /// Returns the shared upload helper for the file, creating it on first use. Example: a
        /// multipage item with scan files A, B and C keys the helper by C.Id; A creates it and B
        /// and C reuse it. If the subclass returns null, the file gets a final error status and
        /// null is returned. jobFile must not be null.
        /// </summary>
        [LantavoTraceEntryExit]
        private LantavoMailboxUploadHelper PrepareFileUpload(LantavoJobFile jobFile)
        {
            LantavoMailboxUploadHelper mailboxUploadHelper;

            LantavoJobFile tmpJobFile;
            if (jobFile.ScanSetting.DoMultipage)
            {
                tmpJobFile = FilterJobFilesForScanProcessing(jobFile.JobItem).LastOrDefault();
            }
            else
            {
                tmpJobFile = jobFile;
            }

            if (!_dictionaryJobFileIdToMailboxHelper.TryGetValue(tmpJobFile.Id, out mailboxUploadHelper))
            {
                // The destination settings are taken from the file being processed, which for
                // multipage items is the first scan file of the item.
                mailboxUploadHelper = this.GetMailboxUploadHelper(jobFile.ScanSetting.FileDestinationFolder, jobFile.ScanSetting.FileName, jobFile.ScanSetting.FileFormatOutputSetting, jobFile.ScanSetting.FileMailboxId, jobFile.ScanSetting.DoIncrementFileName);
                if (mailboxUploadHelper == null)
                {
                    SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ErrorWhileProcessing);
                }
                else
                {
                    _dictionaryJobFileIdToMailboxHelper.Add(tmpJobFile.Id, mailboxUploadHelper);
                }
            }

            return mailboxUploadHelper;
        }

        /// <summary>
        /// Drops the helper keyed by this file's id and deletes its temporary output file; it does
        /// nothing when no helper is keyed by this id.
        /// </summary>
        private void DiscardFileUpload(LantavoJobFile jobFile)
        {
            LantavoMailboxUploadHelper mailboxUploadHelper;
            if (_dictionaryJobFileIdToMailboxHelper.TryGetValue(jobFile.Id, out mailboxUploadHelper))
            {
                _dictionaryJobFileIdToMailboxHelper.Remove(jobFile.Id);
                File.Delete(mailboxUploadHelper.TemporaryFullFilePath);
            }
        }

        /// <summary>
        /// Sets a status that ends this file's stay in the queue, removes the file from the pending
        /// list and triggers the worker so the next file starts. Removing a file that is not in the
        /// list has no effect.
        /// </summary>
        [LantavoTraceEntryExit]
        private void SetScanStatusFinal(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            SetScanStatus(jobFile, status);

            LantavoTracer.TraceInfo("Final scan status for job file {0} (Job Item {2}): {1}", jobFile.Id, status, jobFile.JobItem.Id);

            _pendingJobFilesLock.EnterWriteLock();
            try
            {
                _pendingJobFiles.Remove(jobFile);
            }
            finally
            {
                _pendingJobFilesLock.ExitWriteLock();
            }

            TriggerTask(_executorProcessScanJobs);
        }

        /// <summary>
        /// Builds the filter chain setup: Bitonal and GrayScale use the mono chain with different
        /// color spaces, and Color uses the color chain. A missing chain or an unknown mode yields
        /// an empty string.
        /// </summary>
        private static string GetFilterSetup(LantavoJobFile jobFile)
        {
            string retVal = string.Empty;

            switch (jobFile.ScanSetting.ColorMode)
            {
                case LantavoColorMode.Bitonal:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        retVal = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.BitMonochrome);
                    }
                    break;
                case LantavoColorMode.GrayScale:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        retVal = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.GreyScale);
                    }
                    break;
                case LantavoColorMode.Color:
                    if (jobFile.ScanSetting.FilterChainColor != null)
                    {
                        retVal = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainColor, LantavoFilterChainColorSpace.RGBA);
                    }
                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("Invalid color mode {0}", jobFile.ScanSetting.ColorMode);
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Concatenates the engine's output setup: resolution, filter, stamp, rotation, demo stamp,
        /// edge setup and the write-file part. Single throws InvalidOperationException unless the
        /// file has exactly one page detail; the caller catches it.
        /// </summary>
        private string GetGffScanOutputSetup(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobPage jobPage)
        {
            var jobFile = jobPage.JobFile;
            var rasterPageDetail = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;
            // Example: an OutputResolution of 300 gives /config=(/x_dpi=300 /y_dpi=300).
            var setupSetResolution = string.Format("/config=(/x_dpi={0} /y_dpi={0})", jobFile.ScanSetting.OutputResolution);
            var setupSetFilter = GetFilterSetup(jobFile);
            var setupSetStamp = GetStampSetup(jobPage, mailboxUploadHelper.FinalFileNameWithExtension, rasterPageDetail.Size);
            var setupSetLeadingTrailingEdge = GetLeadingTrailingEdgeSetup(jobFile);

            // Workaround for DE-33242: Converting some documents with landscape orientation slows down the output device
            // Using fixed rotation instead of rotation values (Auto, ByRatio) for all documents.
            var rotationValue = jobFile.ScanSetting.Rotation;
            if (rotationValue != LantavoRotation.Rotation0Backward &&
                rotationValue != LantavoRotation.Rotation90Backward &&
                rotationValue != LantavoRotation.Rotation180Backward &&
                rotationValue != LantavoRotation.Rotation270Backward)
            {
                rotationValue = LantavoRotation.Rotation0Backward;
                LantavoTracer.TraceWarning("ScanSetting.Rotation is set to {0}. Only fixed rotation values are allowed. Fixed rotation by setting its value to {1}", jobFile.ScanSetting.Rotation, rotationValue);
            }

            var setupSetRotate = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(rotationValue);
            var setupSetDemoStamp = GetDemoStampSetup(jobFile);

            var fileFormatOutputSetting = jobFile.ScanSetting.FileFormatOutputSetting;
            // The output format parameter depends on the job's color mode, converted to the output
            // setting's own mode type.
            string outputTypeFormatParameter = fileFormatOutputSetting.GetGraphicsEngineParameter(LantavoFileFormatOutputSetting.Convert(jobFile.ScanSetting.ColorMode));
            LantavoTracer.TraceDev("outputTypeFormatParameter={0}", outputTypeFormatParameter);

            // The boolean is true only for multipage scan files after the first one. All of these
            // write to the same temporary path from the shared helper, so it separates the first
            // writer from the later ones.
            var setupWriteFile = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupWriteFile(
                    mailboxUploadHelper.TemporaryFullFilePath,
                    fileFormatOutputSetting.GraphicsEngineIdentifier,
                    outputTypeFormatParameter,
                    jobFile.ScanSetting.DoMultipage && !IsFirstJobFileForScanProcessing(jobFile),
                    _extractedIccProfileFileName);

            // setupSetResolution already starts and ends with parenthesis so none
            // of the other settings include parenthesis.  No need to add new ones.
            return setupSetResolution +
                   setupSetFilter +
                   setupSetStamp +
                   setupSetRotate +
                   setupSetDemoStamp +
                   setupSetLeadingTrailingEdge +
                   setupWriteFile;
        }

        /// <summary>
        /// Builds the read and write setups for one scan file and enqueues the conversion command.
        /// A missing raster page or a failure while building the command gives a final error
        /// status; in the failure case the temporary upload is also discarded.
        /// </summary>
        [LantavoTraceEntryExit]
        private void AddScanJobToCommandManager(LantavoJobFile jobFile)
        {
            LantavoMailboxUploadHelper mailboxUploadHelper = PrepareFileUpload(jobFile);
            if (mailboxUploadHelper != null)
            {
                Exception exception = null;

                try
                {
                    // Single requires exactly one job page, one page detail and, below, one job
                    // area; any other count throws InvalidOperationException, which is handled
                    // below.
                    LantavoJobPage jobPage = jobFile.JobPages.Single();
                    var rasterPageDetail = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;
                    if (rasterPageDetail == null)
                    {
                        LantavoTracer.TraceThisCannotHappen("Scan job file id {0} (Job id {1}) has no raster page detail", jobFile.Id, jobFile.JobItem.Id);
                        SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ErrorWhileProcessing);
                    }
                    else
                    {
                        // Only one file is started at a time, because the worker starts only the
                        // first pending file, so this single field holds the profile path of the
                        // conversion in flight.
                        _extractedIccProfileFileName =
                            jobFile.ScanSetting.ColorMode == LantavoColorMode.Color
                                ? Path.Combine(GraphicsEngineDebugPath, Guid.NewGuid().ToString())
                                : string.Empty;

                        var setupReadDitheredFile =
                            LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupReadDitheredFile(
                                jobFile.FileDetail.FilePoolFileName,
                                jobPage.JobAreas.Single().AbsoluteRectangle,
                                rasterPageDetail.Resolution,
                                _extractedIccProfileFileName);

                        var fileDestinationSetup = GetGffScanOutputSetup(mailboxUploadHelper, jobPage);

                        var gffParameterEngineCall = new LantavoGffCommandParameterEngineCall(
                            LantavoGffCommandType.EngineCall,
                            LantavoGffCommandPriority.Background,
                            setupReadDitheredFile,
                            fileDestinationSetup,
                            jobFile,
                            CommandManagerProgressChanged);

                        LantavoTracer.TraceInfo("Enqueuing scan of job item {0} (file {1}).", jobFile.JobItem.Id,
                            jobFile.DisplayName);
                        // Commands are enqueued with the job item id.
                        _graphicsCoreCommandManager.AddCommandFromParameter(gffParameterEngineCall, jobFile.JobItem.Id);
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    exception = ex;
                }
                catch (InvalidOperationException ex)
                {
                    exception = ex;
                }
                catch (ArgumentException ex)
                {
                    exception = ex;
                }

                if (exception != null)
                {
                    LantavoTracer.TraceExceptionMessageAndType(exception, "Creation of gff command for job file {0} (Jobitem id {1}) failed.", jobFile.Id, jobFile.JobItem.Id);
                    SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ErrorWhileProcessing);
                    DiscardFileUpload(jobFile);
                }
            }
            else
            {
                // PrepareFileUpload has already given the file a final error status and triggered
                // the next file.
                LantavoTracer.TraceError("No mailbox helper created for mailbox id {0}", jobFile.ScanSetting.FileMailboxId);
            }
        }

        /// <summary>
        /// Chooses between a histogram pre-scan and a direct conversion. Only GrayScale and Color
        /// filters with a black/white point that needs a pre-scan take the histogram path; Bitonal
        /// always converts directly.
        /// </summary>
        [LantavoTraceEntryExit]
        private void StartScanJobProcessing(LantavoJobFile jobFile)
        {
            bool addHistogramCalculation = false;

            switch (jobFile.ScanSetting.ColorMode)
            {
                case LantavoColorMode.GrayScale:
                    if (jobFile.ScanSetting.FilterChainMono != null)
                    {
                        addHistogramCalculation |= LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint);
                    }
                    break;
                case LantavoColorMode.Color:
                    if (jobFile.ScanSetting.FilterChainColor != null)
                    {
                        addHistogramCalculation |= LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint);
                    }
                    break;
            }

            if (addHistogramCalculation)
            {
                AddHistogramCalculationToCommandManager(jobFile);
            }
            else
            {
                AddScanJobToCommandManager(jobFile);
            }

            LantavoTracer.TraceInfo("Started scan processing for job file id {0} (Job id {1})", jobFile.Id, jobFile.JobItem.Id);
        }

        /// <summary>
        /// Worker step: peeks at the head of the queue without removing it. An empty queue asks for
        /// new jobs. A head still PendingForProcessing is started. Any other status means the head
        /// is already in flight, so extra triggers do nothing.
        /// </summary>
        [LantavoTraceEntryExit]
        private void ProcessScanJobsViaExecutionHelper()
        {
            LantavoJobFile jobfile;

            _pendingJobFilesLock.EnterReadLock();
            try
            {
                jobfile = _pendingJobFiles.FirstOrDefault();
            }
            finally
            {
                _pendingJobFilesLock.ExitReadLock();
            }

            if (jobfile == null)
            {
                LantavoTracer.TraceInfo("No more scan jobs in queue, requesting new jobs");
                TriggerRequestNewJob();
                return;
            }

            if (jobfile.ScanSetting.ScanStatus == LantavoProcessingStatuses.PendingForProcessing)
            {
                LantavoTracer.TraceInfo("Starting processing of first job file in queue (id={0}, job id={1})", jobfile.Id, jobfile.JobItem.Id);

                // Setting ProcessingFile before starting is what stops a second trigger from
                // starting the same file again.
                SetScanStatus(jobfile, LantavoProcessingStatuses.ProcessingFile);
                StartScanJobProcessing(jobfile);
            }
            else
            {
                LantavoTracer.TraceInfo("First file in queue not ready for processing (id={0}, job id={1}, status={2})", jobfile.Id, jobfile.JobItem.Id, jobfile.ScanSetting.ScanStatus);
            }
        }

        /// <summary>
        /// Enqueues a histogram over the whole page, from (0,0) to the page size, for page index 0
        /// in RGB at the dithering resolution. The job file is the command's tag so the result can
        /// be matched back.
        /// </summary>
        [LantavoTraceEntryExit]
        private void AddHistogramCalculationToCommandManager(LantavoJobFile jobFile)
        {
            var resolution = GetDitheringResolution(jobFile);

            var fileDetail = jobFile.FileDetail;
            var pageDetail = fileDetail.PageDetails.Single();

            var parameterHistogram = new LantavoGffCommandParameterHistogram(
                    LantavoGffCommandPriority.Background,
                    fileDetail.FilePoolFileName,
                    fileDetail.FileType,
                    fileDetail.ImageDataFormat,
                    0,
                    new LantavoMillimeterRectangle(0, 0, pageDetail.Size.Width, pageDetail.Size.Height),
                    jobFile,
                    resolution,
                    LantavoColorManagementColorSpace.RGB,
                    string.Empty,
                    string.Empty,
                    CommandManagerProgressChanged);

            LantavoTracer.TraceInfo("Enqueuing histogram calculation for job item {0} (file {1}).", jobFile.JobItem.Id, jobFile.DisplayName);
            _graphicsCoreCommandManager.AddCommandFromParameter(parameterHistogram, jobFile.JobItem.Id);
        }

        /// <summary>
        /// Routes engine results for EngineCall and Histogram commands whose tag is a job file
        /// still in the queue; null arguments and other command types are ignored. Any failure
        /// gives the file a final error status and discards its upload. The engine log is stored
        /// for every routed result.
        /// </summary>
        private void HandleGraphicsEngineFinished(LantavoExecutingCommandEventArgs eventArgs, bool success)
        {
            if (eventArgs == null || eventArgs.Command == null || eventArgs.Command.CommandParameter == null)
            {
                return;
            }

            if (eventArgs.Command.CommandType == LantavoGffCommandType.EngineCall ||
                eventArgs.Command.CommandType == LantavoGffCommandType.Histogram)
            {
                var jobFile = eventArgs.Command.CommandParameter.Tag as LantavoJobFile;

                if (jobFile != null)
                {
                    bool containsJobFile = false;

                    _pendingJobFilesLock.EnterReadLock();
                    try
                    {
                        containsJobFile = _pendingJobFiles.Contains(jobFile);
                    }
                    finally
                    {
                        _pendingJobFilesLock.ExitReadLock();
                    }

                    if (containsJobFile)
                    {
                        switch (eventArgs.Command.CommandType)
                        {
                            case LantavoGffCommandType.EngineCall:
                                // The ICC profile belongs only to the conversion, so it is deleted
                                // whether the conversion succeeded or failed.
                                CleanupExtractedIccProfileFile();

                                if (success)
                                {
                                    HandleFileConversionFinished(jobFile);
                                }
                                break;
                            case LantavoGffCommandType.Histogram:
                                if (success)
                                {
                                    HandleHistogramGenerated(jobFile, eventArgs.Result as LantavoHistogram);
                                }
                                break;
                        }

                        if (!success)
                        {
                            SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ErrorWhileProcessing);
                            DiscardFileUpload(jobFile);
                        }

                        StoreGffLogFile(eventArgs.LogFile, jobFile, success, eventArgs.Command.CommandType);
                    }
                    else
                    {
                        // The file is no longer queued, so the worker is re-triggered to keep the
                        // queue moving.
                        LantavoTracer.TraceError("Unexpected graphics engine finished for job file with id {0} not in pending list.", jobFile.Id);
                        TriggerTask(_executorProcessScanJobs);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the histogram to every filter chain whose black/white point needs a pre-scan,
        /// then enqueues the conversion; the file stays in the queue throughout. A null result
        /// gives a final error status.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleHistogramGenerated(LantavoJobFile jobFile, LantavoHistogram histogram)
        {
            if (histogram == null)
            {
                SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ErrorWhileProcessing);
                return;
            }

            if (jobFile.ScanSetting.FilterChainColor != null)
            {
                if (LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint))
                {
                    LantavoFilterManager.SetBlackAndWhitePointOnFilter(jobFile.ScanSetting.FilterChainColor.BlackWhitePoint, histogram);
                }
            }

            if (jobFile.ScanSetting.FilterChainMono != null)
            {
                if (LantavoFilterManager.FilterNeedsPreScan(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint))
                {
                    LantavoFilterManager.SetBlackAndWhitePointOnFilter(jobFile.ScanSetting.FilterChainMono.BlackWhitePoint, histogram);
                }
            }

            SetScanStatus(jobFile, LantavoProcessingStatuses.ConvertingFile);
            AddScanJobToCommandManager(jobFile);
        }

        /// <summary>
        /// Conversion done. A multipage file that is not the last one is finished as
        /// ReadyToUploadFile, which lets the next page start. The last file, or a single-page file,
        /// starts the upload and stays queued until HandleUploadFinished, so CanAcceptScanJob stays
        /// false during the upload.
        /// </summary>
        [LantavoTraceEntryExit]
        protected virtual void HandleFileConversionFinished(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }

            if (jobFile.ScanSetting.DoMultipage && !IsLastJobFileForScanProcessing(jobFile))
            {
                SetScanStatusFinal(jobFile, LantavoProcessingStatuses.ReadyToUploadFile);
            }
            else
            {
                LantavoMailboxUploadHelper mailboxUploadHelper;
                // For the last multipage file this id equals the key chosen in PrepareFileUpload,
                // so the shared helper is found here.
                if (_dictionaryJobFileIdToMailboxHelper.TryGetValue(jobFile.Id, out mailboxUploadHelper))
                {
                    _dictionaryJobFileIdToMailboxHelper.Remove(jobFile.Id);

                    var fileInformation = new LantavoFileInfo(mailboxUploadHelper.TemporaryFullFilePath);
                    long fileSize = fileInformation.Size;

                    if (jobFile.ScanSetting.DoMultipage)
                    {
                        foreach (var scanJobFile in FilterJobFilesForScanProcessing(jobFile.JobItem))
                        {
                            // The file size of the single combined output file is recorded on
                            // every scan file of the item.
                            SetScanStatusAndFileSize(scanJobFile, LantavoProcessingStatuses.UploadingFile, fileSize);
                        }
                    }
                    else
                    {
                        SetScanStatusAndFileSize(jobFile, LantavoProcessingStatuses.UploadingFile, fileSize);
                    }

                    // Mailbox handles set of filetransferstatus for all jobfiles of the jobitem
                    this.HandleFileUpload(mailboxUploadHelper, jobFile);
                }
                else
                {
                    LantavoTracer.TraceError("Unexpected graphics engine finished for job file id {0} having no upload helper.", jobFile.Id);
                    // Without a helper nothing will finish this file, so the worker is
                    // re-triggered and the file remains at the head of the queue.
                    TriggerTask(_executorProcessScanJobs);
                }
            }
        }

        /// <summary>
        /// Moves the engine log into the debug folder and returns the new path, or empty if the log
        /// was not moved. Example: a failed EngineCall for C:\in\scan1.tif becomes "Scan scan1.tif
        /// (failed).txt", and a successful histogram becomes "Scan Histogram scan1.tif
        /// (success).txt". Nothing happens without a log file or a debug path.
        /// </summary>
        [LantavoTraceEntryExit]
        private string StoreGffLogFile(string logFile, LantavoJobFile jobFile, bool success, LantavoGffCommandType commandType)
        {
            string graphicsEngineDebugPath = GraphicsEngineDebugPath;
            string destinationFile = string.Empty;

            if (!string.IsNullOrEmpty(logFile) && !string.IsNullOrEmpty(graphicsEngineDebugPath))
            {
                if (File.Exists(logFile))
                {
                    try
                    {
                        if (!Directory.Exists(graphicsEngineDebugPath))
                        {
                            Directory.CreateDirectory(graphicsEngineDebugPath);
                        }

                        destinationFile = Path.Combine(
                            graphicsEngineDebugPath,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                @"Scan{0} {1} ({2}).txt",
                                commandType == LantavoGffCommandType.Histogram ? @" Histogram" : @"",
                                Path.GetFileName(jobFile.OriginalFileName),
                                success ? "success" : "failed"));

                        // File.Move throws if the destination exists, so an older log with the
                        // same name is deleted first.
                        if (File.Exists(destinationFile))
                        {
                            File.Delete(destinationFile);
                        }

                        File.Move(logFile, destinationFile);
                        LantavoTracer.TraceInfo("Successfully moved GFF log file for job file id {0} to {1}", jobFile.Id, destinationFile);
                    }
                    catch (IOException ex)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(ex, "Move of log file from {0} to {1} failed.", logFile, destinationFile);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(ex, "Move of log file from {0} to {1} failed.", logFile, destinationFile);
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }

            return destinationFile;
        }

        /// <summary>
        /// Deletes the current ICC profile file and always resets the name to empty, even when
        /// deletion fails with an I/O or access error, so the name is never reused.
        /// </summary>
        private void CleanupExtractedIccProfileFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(_extractedIccProfileFileName))
                {
                    File.Delete(_extractedIccProfileFileName);
                }
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, @"Error deleting file {0} (intermediate file)", _extractedIccProfileFileName);
            }
            catch (UnauthorizedAccessException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, @"Error deleting file {0} (intermediate file)", _extractedIccProfileFileName);
            }

            _extractedIccProfileFileName = string.Empty;
        }

        /// <summary>
        /// True when the file is the first scan file of its item in page order; an item without
        /// scan files gives false.
        /// </summary>
        private static bool IsFirstJobFileForScanProcessing(LantavoJobFile jobFile)
        {
            return jobFile.Equals(FilterJobFilesForScanProcessing(jobFile.JobItem).FirstOrDefault());
        }

        /// <summary>
        /// True when the file is the last scan file of its item in page order; this file is the one
        /// that owns the shared upload helper.
        /// </summary>
        private static bool IsLastJobFileForScanProcessing(LantavoJobFile jobFile)
        {
            return jobFile.Equals(FilterJobFilesForScanProcessing(jobFile.JobItem).LastOrDefault());
        }

        /// <summary>
        /// Scan files of an item are the files of its pages that have a scan setting, in page
        /// order; the sequence is lazy and is evaluated again on each call.
        /// </summary>
        private static IEnumerable<LantavoJobFile> FilterJobFilesForScanProcessing(LantavoJobItem jobItem)
        {
            return jobItem.JobPages.Where(jp => jp.JobFile.ScanSetting != null).Select(jp => jp.JobFile);
        }
    }
}
