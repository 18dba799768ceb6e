using System;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    ///     The scan status of a job file; every status before a result file exists carries <see cref="ResultFileNotCreated" />.
    /// </summary>
    [Flags]
    public enum LantavoProcessingStatuses
    {
        ResultFileNotCreated = 1,
        WaitingForFileTransfer = 2 | ResultFileNotCreated,
        PendingForProcessing = 4 | ResultFileNotCreated,
        ProcessingFile = 8 | ResultFileNotCreated,
        ConvertingFile = 16 | ResultFileNotCreated,
        ReadyToUploadFile = 32,
        UploadingFile = 64,
        UploadFinished = 128,
        ErrorWhileProcessing = 256 | ResultFileNotCreated,
        Virtual = 512 | ResultFileNotCreated
    }
}
