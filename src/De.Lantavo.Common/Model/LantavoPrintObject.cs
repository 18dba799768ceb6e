/*
 * One object placed for printing: a task link that only code in the same assembly sets, the print
 * setting, the roll width, the size used for nesting, the printed position, two extra scale
 * factors that start at 1, and numeric ids for media, print mode, tray, feeder, folding and media
 * size.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPrintObject
    {
        public LantavoPrintTask PrintTask { get; internal set; }

        public LantavoPrintSetting PrintSetting { get; set; }

        public double RollWidth { get; set; }

        public LantavoMillimeterSize SizeForNesting { get; set; } = new LantavoMillimeterSize();

        /// <summary>
        /// Starts as a zero rectangle at the origin rather than null.
        /// </summary>
        public LantavoMillimeterRectangle PrintPosition { get; set; } = new LantavoMillimeterRectangle(0, 0, 0, 0);

        public double AdditionalScaleFactorX { get; set; } = 1;

        public double AdditionalScaleFactorY { get; set; } = 1;

        public int MediaId { get; set; }

        public int MediaInfoVersionId { get; set; }

        public int PrintModeId { get; set; }

        public int PrintModeVersionId { get; set; }

        public int ExitTray { get; set; }

        public int UsedFeederIndex { get; set; }

        public int RequestedFeederType { get; set; }

        public int FoldingProgram { get; set; }

        public int MediaSizeId { get; set; }

        public LantavoColorantColor MonochromeColorant { get; set; }
    }
}
