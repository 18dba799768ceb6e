namespace De.DalnoVel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    using De.Lantavo.Common.Localization;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Base implementation of a placeholder expander.
    /// </summary>
    public abstract class LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Gets the printer.
        /// </summary>
        protected ILantavoTarget Printer { get; private set; }

        /// <summary>
        /// Gets the job item data.
        /// </summary>
        protected LantavoJobItemSubset JobItemSubset { get; private set; }

        /// <summary>
        /// Gets the printer network settings.
        /// </summary>
        protected LantavoNetworkSetting NetworkSetting { get; private set; }

        /// <summary>
        /// Gets the expanded placeholders.
        /// key = placeholders un-expanded; value = placeholders expanded.
        /// </summary>
        protected Dictionary<string, string> ExpandedPlaceholders { get; private set; }

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        protected CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// Gets the scan counter.
        /// </summary>
        protected LantavoScanCounter ScanCounter { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBasePlaceholderExpander"/> class.
        /// </summary>
        /// <param name="printer">
        /// The printer.
        /// </param>
        /// <param name="networkSetting">
        /// The network setting.
        /// </param>
        /// <param name="jobItemSubset">
        /// The job item subset.
        /// </param>
        /// <param name="scanCounter">
        /// The scan Length Counter.
        /// </param>
        /// <param name="currentCulture">
        /// The current Culture.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// if current Culture is null reference.
        /// </exception>
        protected LantavoBasePlaceholderExpander(
            ILantavoTarget printer,
            LantavoNetworkSetting networkSetting,
            LantavoJobItemSubset jobItemSubset,
            LantavoScanCounter scanCounter,
            CultureInfo currentCulture)
        {
            // Only the culture is required; printer, network setting, job item subset and scan
            // counter may be null, and each is checked before use when placeholders are filled.
            if (currentCulture == null)
            {
                throw new ArgumentNullException(
                    LantavoNewToolsPortable.GetMemberName(
                        () => currentCulture));
            }

            this.Printer = printer;
            this.NetworkSetting = networkSetting;
            this.JobItemSubset = jobItemSubset;
            this.CurrentCulture = currentCulture;
            this.ScanCounter = scanCounter;
            // The dictionary starts empty; ExpandText treats that emptiness as "not filled yet".
            this.ExpandedPlaceholders = new Dictionary<string, string>();
        }

        /// <summary>
        /// Convert counter unit string to web response readable string.
        /// </summary>
        /// <param name="value">
        /// The unit value from web response.
        /// </param>
        /// <returns>
        /// A unit string.
        /// </returns>
        private static string MeterUnitToString(long value)
        {
            var result = string.Empty;

            // Codes with no case here (5 to 7, negatives, above 9) yield an empty unit string, so
            // the placeholder expands to nothing.
            switch (value)
            {
                case 0:
                    result = LantavoCommonResource.Units_Meter_UnitSymbol;
                    break;
                case 1:
                    result = LantavoCommonResource.Units_Decimeter_UnitSymbol;
                    break;
                case 2:
                    result = LantavoCommonResource.Units_SquareMeter_UnitSymbol;
                    break;
                case 3:
                    result = LantavoCommonResource.Units_SquareDecimeter_UnitSymbol;
                    break;
                case 4:
                    result = LantavoCommonResource.Units_NumberOf_UnitSymbol;
                    break;
                case 8:
                    result = LantavoCommonResource.Units_Feet_UnitSymbol;
                    break;
                case 9:
                    result = LantavoCommonResource.Units_SquareFeet_UnitSymbol;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Replace text for formation date time.
        /// </summary>
        /// <param name="text">
        /// The Text to be adjusted.
        /// </param>
        /// <param name="variable">
        /// The Text Variable.
        /// </param>
        /// <param name="value">
        /// The DateTime value.
        /// </param>
        /// <param name="culture">
        /// The Culture.
        /// </param>
        /// <returns>
        /// The text, in which values from {___:valueDateTime} are replaced.
        /// </returns>
        private static string FormattedDateTimeReplacement(string text, string variable, DateTime value, IFormatProvider culture)
        {
            // The format is every character up to the first closing brace, so a format can never
            // contain '}'.
            var regex = new Regex("{" + variable + ":[^}]*}");
            var result = text;

            foreach (Match match in regex.Matches(text))
            {
                // For a variable X, the match "{X:yyyy-MM-dd}" gives "{X:" removed, then the
                // trailing '}' removed, leaving the format "yyyy-MM-dd". An empty format "{X:}"
                // falls back to the general "G" pattern. A pattern DateTime cannot parse throws
                // FormatException.
                var format = match.Value.Replace("{" + variable + ":", string.Empty);
                format = format.Remove(format.Length - 1);

                // Replace works on the whole result, so every copy of an identical match is
                // replaced at once; a repeated match then finds nothing left.
                result = result.Replace(match.Value, value.ToString(format, culture));
            }

            return result;
        }

        /// <summary>
        /// Insert expanded placeholders to dictionary.
        /// </summary>
        /// <param name="dateTimeNow">
        /// The <see cref="DateTime"/> now.
        /// </param>
        protected virtual void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            // Only installed printers supply name, serial and counters; any other target leaves
            // those placeholders unexpanded.
            var target = this.Printer as LantavoInstalledPrinter;
            if (target != null)
            {
                var printerState = target.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterName_Name] = target.DisplayName;
                // Without product info the serial number key is never added.
                if (target.PrinterStateInfo.ProductInfo != null)
                {
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Name] = target.PrinterStateInfo.ProductInfo.SerialNumber;
                }

                // Without printer state none of the counter or unit keys are added, and their
                // placeholders stay as they are.
                if (printerState != null)
                {
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterA_Name] =
                        printerState.Counter.CounterA.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterB_Name] =
                        printerState.Counter.CounterB.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterC_Name] =
                        printerState.Counter.CounterC.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterD_Name] =
                        printerState.Counter.CounterD.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterE_Name] =
                        printerState.Counter.CounterE.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterF_Name] =
                        printerState.Counter.CounterF.Value.ToString(this.CurrentCulture);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterG_Name] =
                        printerState.Counter.CounterG.Value.ToString(this.CurrentCulture);

                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterAUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterA.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterBUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterB.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterCUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterC.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterDUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterD.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterEUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterE.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterFUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterF.Unit);
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CounterGUnit_Name] =
                        MeterUnitToString(printerState.Counter.CounterG.Unit);

                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_TotalRun_Name] =
                        printerState.Counter.TotalCounter.ToString(this.CurrentCulture);
                }
            }

            // Without network settings the IP placeholder is left unexpanded.
            if (this.NetworkSetting != null)
            {
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterIp_Name] = this.NetworkSetting.IpAddress;
            }

            // Scan count and length are added only when a scan counter is given.
            if (this.ScanCounter != null)
            {
                this.ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_ScanCount_Name] =
                    this.ScanCounter.Count.ToString(this.CurrentCulture);

                // Use fallback info instead of variable isMetric then
                // we only expand metric or English than do unit conversions.
                var currentInfo = LantavoConversion.GetFallbackSystem(this.CurrentCulture);

                this.ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_ScanLength_Name] =
                    currentInfo.Length.MakeValueStringFromStandard(this.ScanCounter.RunLength, false, this.CurrentCulture);
            }

            // These plain forms use the culture's own patterns; custom patterns go through the
            // "{key:format}" syntax in ExpandText.
            this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_DateTime_Name] =
                dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.FullDateTimePattern, this.CurrentCulture);
            this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentDate_Name] =
                dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.ShortDatePattern, this.CurrentCulture);
            this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentTime_Name] =
                dateTimeNow.ToString(this.CurrentCulture.DateTimeFormat.ShortTimePattern, this.CurrentCulture);

            // Job ticket, user and accounting tags come only from the job item subset; without it
            // they and the legacy keys stay unexpanded.
            if (this.JobItemSubset != null)
            {
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobTicket_Name] =
                    this.JobItemSubset.Id.ToString(this.CurrentCulture);
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobUser_Name] =
                    this.JobItemSubset.JobOwner;
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name] =
                    this.JobItemSubset.AccountingProject;
                this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name] =
                    this.JobItemSubset.AccountingDepartment;

                // The legacy keys copy the values already stored under the common keys, so they
                // must be assigned after those keys.
                this.ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_UserName_Name] =
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_JobUser_Name];
                this.ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_JobNumber_Name] =
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name];
                this.ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_JobDescription_Name] =
                    this.ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name];

                // The debug placeholder always expands to nothing, but only when a job item subset
                // is present.
                this.ExpandedPlaceholders[LantavoCommonResource.LegacyPlaceholder_Debug_Name] =
                    string.Empty;
            }
        }

        /// <summary>
        /// replaces a label in preset text with value(s) from corresponding job items.
        /// </summary>
        /// <param name="text">
        /// The text to expand.
        /// </param>
        /// <returns>
        /// The expanded text.
        /// </returns>
        public string ExpandText(string text)
        {
            // One timestamp per call, so all three formatted date and time forms in the same text
            // agree.
            var dateTimeNow = DateTime.Now;

            // Cache dictionary to boost performance.
            // since we will call this function multiple times, it will boost the performance by caching expanded dictionary.
            if (!this.ExpandedPlaceholders.Any())
            {
                // We do update the ExpandedPlaceholders here because this xxxComponent class
                // is not able to initialize or update ExpandedPlaceholders when we create the class instance.
                this.FillPlaceholderExpansion(dateTimeNow);
            }

            var result = text;
            foreach (var placeholder in this.ExpandedPlaceholders)
            {
                // A null value removes the placeholder, as string.Replace treats null as empty.
                // Placeholders without a key stay in the text unchanged, and a null text throws
                // here.
                result = result.Replace("{" + placeholder.Key + "}", placeholder.Value);
            }

            // These run after the plain pass, which only replaces exact "{key}" forms and leaves
            // "{key:format}" untouched.
            result = FormattedDateTimeReplacement(result, LantavoCommonResource.CommonPlaceholder_DateTime_Name, dateTimeNow, this.CurrentCulture);
            result = FormattedDateTimeReplacement(result, LantavoCommonResource.CommonPlaceholder_CurrentDate_Name, dateTimeNow, this.CurrentCulture);
            result = FormattedDateTimeReplacement(result, LantavoCommonResource.CommonPlaceholder_CurrentTime_Name, dateTimeNow, this.CurrentCulture);

            return result;
        }
    }
}
