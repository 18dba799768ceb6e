/*
 * Settings and results of one scan: status flags, color mode, filter chains, output format, file
 * name, destination folder and mailbox, multipage and name-increment switches, resolution,
 * rotation, resulting file size and finish time.
 */
using System;

namespace De.Lantavo.Common.Model
{
    public class LantavoScanSetting
    {
        public LantavoProcessingStatuses ScanStatus { get; set; }

        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// Both filter chains and the output setting start null; nothing in this class creates
        /// them.
        /// </summary>
        public LantavoScanFilterChainColor FilterChainColor { get; set; }

        public LantavoScanFilterChainMono FilterChainMono { get; set; }

        public LantavoFileFormatOutputSetting FileFormatOutputSetting { get; set; }

        public string FileName { get; set; }

        public string FileDestinationFolder { get; set; }

        public int FileMailboxId { get; set; }

        public bool DoMultipage { get; set; }

        public bool DoIncrementFileName { get; set; }

        /// <summary>
        ///     Gets or sets the output resolution in dpi.
        /// </summary>
        public int OutputResolution { get; set; }

        public LantavoRotation Rotation { get; set; }

        public long ResultingFileSize { get; set; }

        /// <summary>
        /// Null until a finish time is set.
        /// </summary>
        public DateTime? FinishedAt { get; set; }
    }
}
