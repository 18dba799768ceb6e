/*
 * Parameters for a histogram command, whose constructor always sets the type to Histogram: the
 * source file, file type, image data format, page index, area in millimetres, resolution, color
 * space and two ICC parameter strings.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    public sealed class LantavoGffCommandParameterHistogram : LantavoGffCommandParameter
    {
        public LantavoGffCommandParameterHistogram(
            LantavoGffCommandPriority priority,
            string fileName,
            string fileType,
            string imageDataFormat,
            int pageIndex,
            LantavoMillimeterRectangle rectangle,
            object tag,
            LantavoResolution resolution,
            LantavoColorManagementColorSpace colorSpace,
            string iccParameterPostscript,
            string iccParameterImage,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressChanged)
            : base(LantavoGffCommandType.Histogram, priority, tag, progressChanged)
        {
            FileName = fileName;
            FileType = fileType;
            ImageDataFormat = imageDataFormat;
            PageIndex = pageIndex;
            // Stores the caller's rectangle object itself, so later changes to it, for example by
            // ApplyRelativeRectangle, show here too.
            Rectangle = rectangle;
            Resolution = resolution;
            ColorSpace = colorSpace;
            // Holds ready-built ICC strings such as those from GetIccParameterForPostscript and
            // GetIccParameterForRaster.
            IccParameterPostscript = iccParameterPostscript;
            IccParameterImage = iccParameterImage;
        }

        public string FileName { get; }

        public string FileType { get; }

        public string ImageDataFormat { get; }

        public int PageIndex { get; }

        public LantavoMillimeterRectangle Rectangle { get; }

        public LantavoResolution Resolution { get; }

        public LantavoColorManagementColorSpace ColorSpace { get; }

        public string IccParameterPostscript { get; }

        public string IccParameterImage { get; }
    }
}
