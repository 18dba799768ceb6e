/*
 * Fixed invariant strings: placeholder names, unit symbols and two message formats. Each property
 * returns a literal, so no value varies with culture or state.
 */
namespace De.DalnoVel
{
    public static class LantavoCommonResource
    {
        /// <summary>
        /// Each placeholder name equals the text between the group prefix and "_Name". CounterA to
        /// CounterG each have a matching Unit name.
        /// </summary>
        public static string CommonPlaceholder_AccountingTagOne_Name => "AccountingTagOne";
        public static string CommonPlaceholder_AccountingTagTwo_Name => "AccountingTagTwo";
        public static string CommonPlaceholder_CounterAUnit_Name => "CounterAUnit";
        public static string CommonPlaceholder_CounterA_Name => "CounterA";
        public static string CommonPlaceholder_CounterBUnit_Name => "CounterBUnit";
        public static string CommonPlaceholder_CounterB_Name => "CounterB";
        public static string CommonPlaceholder_CounterCUnit_Name => "CounterCUnit";
        public static string CommonPlaceholder_CounterC_Name => "CounterC";
        public static string CommonPlaceholder_CounterDUnit_Name => "CounterDUnit";
        public static string CommonPlaceholder_CounterD_Name => "CounterD";
        public static string CommonPlaceholder_CounterEUnit_Name => "CounterEUnit";
        public static string CommonPlaceholder_CounterE_Name => "CounterE";
        public static string CommonPlaceholder_CounterFUnit_Name => "CounterFUnit";
        public static string CommonPlaceholder_CounterF_Name => "CounterF";
        public static string CommonPlaceholder_CounterGUnit_Name => "CounterGUnit";
        public static string CommonPlaceholder_CounterG_Name => "CounterG";
        public static string CommonPlaceholder_CurrentDate_Name => "CurrentDate";
        public static string CommonPlaceholder_CurrentTime_Name => "CurrentTime";
        public static string CommonPlaceholder_DateTime_Name => "DateTime";
        public static string CommonPlaceholder_JobTicket_Name => "JobTicket";
        public static string CommonPlaceholder_JobUser_Name => "JobUser";
        public static string CommonPlaceholder_PrinterIp_Name => "PrinterIp";
        public static string CommonPlaceholder_PrinterName_Name => "PrinterName";
        public static string CommonPlaceholder_PrinterSerialNumber_Name => "PrinterSerialNumber";
        public static string CommonPlaceholder_TotalRun_Name => "TotalRun";
        /// <summary>
        /// The legacy, notification and stamp groups follow the same naming rule as the common
        /// group.
        /// </summary>
        public static string LegacyPlaceholder_Debug_Name => "Debug";
        public static string LegacyPlaceholder_JobDescription_Name => "JobDescription";
        public static string LegacyPlaceholder_JobNumber_Name => "JobNumber";
        public static string LegacyPlaceholder_UserName_Name => "UserName";
        public static string NotificationPlaceholder_ScanCount_Name => "ScanCount";
        public static string NotificationPlaceholder_ScanLength_Name => "ScanLength";
        public static string StampPlaceholder_FileName_Name => "FileName";
        public static string StampPlaceholder_PageNumber_Name => "PageNumber";

        /// <summary>
        /// Unit symbols. The square forms append U+00B2, superscript two, so the square metre
        /// symbol is "m²".
        /// </summary>
        public static string Units_Meter_UnitSymbol => "m";
        public static string Units_Decimeter_UnitSymbol => "dm";
        public static string Units_SquareMeter_UnitSymbol => "m\u00B2";
        public static string Units_SquareDecimeter_UnitSymbol => "dm\u00B2";
        /// <summary>
        /// "#" is the symbol for a plain count.
        /// </summary>
        public static string Units_NumberOf_UnitSymbol => "#";
        public static string Units_Feet_UnitSymbol => "ft";
        public static string Units_SquareFeet_UnitSymbol => "ft\u00B2";

        /// <summary>
        /// Format with one {0} slot; pass it through string.Format or ExceptionFormat to fill it.
        /// </summary>
        public static string SingletonAlreadyInitialized => "{0} is already initialized.";

        /// <summary>
        /// {0} takes the scanner info file name.
        /// </summary>
        public static string ScannerInfoXmlNotValid => "Scanner info file {0} is not valid.";
    }
}
