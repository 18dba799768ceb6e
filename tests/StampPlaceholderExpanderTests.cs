/*
 * Tests LantavoStampPlaceholderExpander.ExpandText, which replaces {Name} placeholders in stamp
 * text with values taken from a job page, a printer, a network setting, a scan counter and a
 * culture. Pages builds one job item with a single file of three pages, and Expand wraps the fixed
 * printer, network and counter data around a chosen page. The tests cover every placeholder,
 * file-name and page-number rules for other job types and scan statuses, counter unit symbols,
 * feet conversion and argument checks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using De.DalnoVel;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Xunit;

namespace De.DalnoVel.Tests
{
    public class StampPlaceholderExpanderTests
    {
        [Fact]
        public void ExpandTextFillsEveryPlaceholderOfAScannedPage()
        {
            // Every static property of LantavoCommonResource ending in _Name supplies one
            // placeholder name; the text joins them with '|' and appends a DateTime placeholder
            // that carries a format after the colon.
            var names = typeof(LantavoCommonResource).GetProperties().Where(p => p.Name.EndsWith("_Name")).Select(p => (string)p.GetValue(null)).ToList();
            var text = string.Join("|", names.Select(n => "{" + n + "}")) + "|{" + LantavoCommonResource.CommonPlaceholder_DateTime_Name + ":yyyy-MM-dd}";

            // Splitting on '|' pairs each part with its name by position.
            var parts = Expand(Pages(LantavoJobTypes.None, LantavoProcessingStatuses.UploadFinished)[0], "en-GB", text).Split('|');

            Assert.DoesNotContain(parts, p => p.Contains("{"));
            var values = names.Select((n, i) => new { n, v = parts[i] }).ToDictionary(x => x.n, x => x.v);
            var keys = new[] { "FileName", "PageNumber", "JobTicket", "JobUser", "UserName", "AccountingTagOne", "JobNumber", "AccountingTagTwo", "JobDescription", "PrinterName", "PrinterSerialNumber", "CounterA", "CounterAUnit", "PrinterIp", "ScanCount", "ScanLength" };
            // Values follow from the data in Pages and Expand: FileName joins "Plan" and the
            // extension "pdf", JobTicket is item Id 42, tags 1 and 2 also feed JobNumber and
            // JobDescription, and RunLength 12500 shows as ScanLength 12.5 under en-GB.
            Assert.Equal(new[] { "Plan.pdf", "1", "42", "anna", "anna", "P-7", "P-7", "Roof", "Roof", "TZ-3600", "SN1", "12.5", "m\u00B2", "10.0.0.5", "3", "12.5" }, keys.Select(k => values[k]));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), parts.Last());
        }

        [Fact]
        public void CopyJobTakesOriginalFileNameAndCountsOnlyActivePages()
        {
            var pages = Pages(LantavoJobTypes.EmailToMyself, LantavoProcessingStatuses.UploadFinished);
            pages[1].ProcessStatus = LantavoProcessStatus.Inactive;

            // For EmailToMyself, FileName is the file name of OriginalFileName without its
            // directory; with page 1 inactive, the third page counts as 2.
            Assert.Equal("Scan.tif 2", Expand(pages[2], "en-GB", "{FileName} {PageNumber}"));
        }

        [Fact]
        public void VirtualScanLeavesFileNamePlaceholder()
        {
            var pages = Pages(LantavoJobTypes.None, LantavoProcessingStatuses.Virtual);
            pages[1].ProcessStatus = LantavoProcessStatus.Inactive;

            // With Virtual status, {FileName} is left as written and the inactive page still
            // counts, so the third page is 3.
            Assert.Equal("{FileName} 3", Expand(pages[2], "en-GB", "{FileName} {PageNumber}"));
        }

        [Theory]
        [InlineData(0, "m")]
        [InlineData(1, "dm")]
        [InlineData(2, "m\u00B2")]
        [InlineData(3, "dm\u00B2")]
        [InlineData(4, "#")]
        [InlineData(8, "ft")]
        [InlineData(9, "ft\u00B2")]
        [InlineData(5, "")]
        public void CounterUnitCodeGivesItsSymbol(long unit, string symbol)
        {
            Assert.Equal("<" + symbol + ">", Expand(Pages(LantavoJobTypes.None, LantavoProcessingStatuses.UploadFinished)[0], "en-GB", "<{CounterAUnit}>", unit));
        }

        [Fact]
        public void ScanLengthIsInFeetUnderEnUs()
        {
            // 12.5 m divided by 0.3048 gives 41.0105, which appears as 41.01 under en-US.
            Assert.Equal("41.01", Expand(Pages(LantavoJobTypes.None, LantavoProcessingStatuses.UploadFinished)[0], "en-US", "{ScanLength}"));
        }

        [Fact]
        public void NullPageOrCultureThrows()
        {
            var page = Pages(LantavoJobTypes.None, LantavoProcessingStatuses.UploadFinished)[0];

            // With every argument null, the error names jobPage, so the page is checked before the
            // culture.
            Assert.Equal("jobPage", Assert.Throws<ArgumentNullException>(() => new LantavoStampPlaceholderExpander(null, null, null, null, CultureInfo.InvariantCulture)).ParamName);
            Assert.Equal("currentCulture", Assert.Throws<ArgumentNullException>(() => new LantavoStampPlaceholderExpander(null, null, page, null, null)).ParamName);
        }

        private static LantavoJobPage[] Pages(LantavoJobTypes jobType, LantavoProcessingStatuses status)
        {
            // The expander receives only a page, yet it reports this item's Id and owner, so it
            // reaches the file and the item through that page.
            var item = new LantavoJobItem { Id = 42, JobOwner = "anna", JobType = jobType };
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 1, Value = "P-7" });
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 2, Value = "Roof" });
            var file = new LantavoJobFile { ScanSetting = new LantavoScanSetting { ScanStatus = status, FileName = "Plan", FileFormatOutputSetting = new LantavoFileFormatOutputSetting { DefaultExtension = "pdf" } } };
            file.FileDetail.OriginalFileName = Path.Combine(Path.GetTempPath(), "Scan.tif");
            item.JobFiles.Add(file);
            var pages = new[] { new LantavoJobPage(), new LantavoJobPage(), new LantavoJobPage() };
            foreach (var page in pages)
            {
                file.JobPages.Add(page);
            }

            return pages;
        }

        /// <summary>
        /// The unit argument defaults to 2, which the theory shows as m².
        /// </summary>
        private static string Expand(LantavoJobPage page, string culture, string text, long unit = 2)
        {
            var printer = new LantavoInstalledPrinter { DisplayName = "TZ-3600" };
            printer.PrinterStateInfo.ProductInfo.SerialNumber = "SN1";
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.CounterA = new LantavoCounterValue { Value = 12.5, Unit = unit };
            var counter = new LantavoScanCounter { Count = 3, RunLength = 12500 };

            return new LantavoStampPlaceholderExpander(printer, new LantavoNetworkSetting { IpAddress = "10.0.0.5" }, page, counter, new CultureInfo(culture)).ExpandText(text);
        }
    }
}
