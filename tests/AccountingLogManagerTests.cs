/*
 * Checks the quoted CSV accounting log that LantavoAccountingLogManagerBase writes for a job item.
 * Job builds an item whose named files have all finished uploading, each with one 1000 by 500 mm
 * area. Run hands the item to a Manager working in a fresh temporary folder, reads back the
 * month's log file and deletes the folder. Fields splits one line into its columns so that tests
 * can check single columns by index. The Manager and Provider doubles fix the mailbox mapping and
 * the known user and tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using De.DalnoVel;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.DalnoVel.Tests
{
    public class AccountingLogManagerTests
    {
        [Fact]
        public void DoScanAccountingWritesOneLinePerScannedFile()
        {
            // Plan appears twice, so the test expects both Plan files to share one line, with a
            // count of 2 and an area of 1.0000000 (two areas of 0.5 m²), and Site to get its own
            // line: three named files give two lines.
            var lines = Run(Job(7, LantavoJobTypes.Color2, "Plan", "Plan", "Site"), LantavoUnitSystem.Metric, 1);

            Assert.Equal(2, lines.Length);
            Assert.Equal("\"Plan.pdf\",\"2\",\"1\",\"\",\"\",\"\",\"Anna Berg\",\"P-7\",\"Roof\",\"1\",\"\",\"\",\"\",\"2048\",\"1.0000000\",\"2026-12-03\",\"14:05:06\",\"\",\"\",\"\",\"M\"", lines[0]);
            Assert.StartsWith("\"Site.pdf\",\"1\",", lines[1]);
        }

        [Fact]
        public void QuotesInsideFieldsAreDoubled()
        {
            var item = Job(7, LantavoJobTypes.None, "Plan");
            // Index 1 is the value for tag 2, which takes the place of Roof.
            item.AccountingSetting.AccountingValues[1].Value = "12\" roll";

            // The value is expected between quotes with its inner quote doubled, as CSV quoting
            // does.
            Assert.Contains(",\"P-7\",\"12\"\" roll\",\"1\",", Run(item, LantavoUnitSystem.Metric, 1)[0]);
        }

        [Fact]
        public void UnknownUserGivesOwnerAndEnglishGivesSquareFeet()
        {
            var fields = Fields(Run(Job(8, LantavoJobTypes.None, "Plan"), LantavoUnitSystem.English, 1)[0]);

            // Provider knows only user 7, so for user 8 the test expects the job owner in column 6
            // in place of a display name; column 14 shows the 0.5 m² area in square feet and
            // column 20 the unit letter E.
            Assert.Equal(new[] { "0", "anna", "5.3819500", "E" }, new[] { fields[2], fields[6], fields[14], fields[20] });
        }

        [Fact]
        public void DestinationFollowsCopyJobGroupAndResultFile()
        {
            var copy = Job(7, LantavoJobTypes.OutputTypeCopy, "Plan");
            var unknown = Job(7, LantavoJobTypes.None, "Plan");
            // Mailbox ids here are LantavoMailboxGroup values cast to int, which the Manager
            // double casts straight back.
            unknown.JobFiles[0].ScanSetting.FileMailboxId = (int)LantavoMailboxGroup.Unknown;
            var notCreated = Job(7, LantavoJobTypes.None, "Plan");
            // ProcessingFile includes the ResultFileNotCreated flag, so this file counts as having
            // no result file.
            notCreated.JobFiles[0].ScanSetting.ScanStatus = LantavoProcessingStatuses.ProcessingFile;

            // Column 9 is expected as 5 for a copy job, 1 for the Network group (first test), 0
            // for the Unknown group, and 0 with empty name and size columns where no result file
            // exists.
            Assert.Equal("5", Fields(Run(copy, LantavoUnitSystem.Metric, 1)[0])[9]);
            Assert.Equal("0", Fields(Run(unknown, LantavoUnitSystem.Metric, 1)[0])[9]);
            var fields = Fields(Run(notCreated, LantavoUnitSystem.Metric, 1)[0]);
            Assert.Equal(new[] { "", "0", "" }, new[] { fields[0], fields[9], fields[13] });
        }

        [Fact]
        public void SecondRunAppendsAndNullJobItemThrows()
        {
            // Two runs with the same manager give two lines in the same monthly file, so the log
            // is appended to, not rewritten.
            Assert.Equal(2, Run(Job(7, LantavoJobTypes.None, "Plan"), LantavoUnitSystem.Metric, 2).Length);
            // The ArgumentNullException must name the jobItem parameter.
            Assert.Equal("jobItem", Assert.Throws<ArgumentNullException>(() => new Manager(Path.GetTempPath(), LantavoUnitSystem.Metric).DoScanAccounting(null)).ParamName);
        }

        private static LantavoJobItem Job(int userId, LantavoJobTypes jobType, params string[] fileNames)
        {
            var item = new LantavoJobItem { JobOwner = "anna", JobType = jobType };
            item.AccountingSetting.UserId = userId;
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 1, Value = "P-7" });
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 2, Value = "Roof" });
            foreach (var name in fileNames)
            {
                var file = new LantavoJobFile { ScanSetting = new LantavoScanSetting { FileName = name, FileFormatOutputSetting = new LantavoFileFormatOutputSetting { DefaultExtension = "pdf" }, ScanStatus = LantavoProcessingStatuses.UploadFinished, ResultingFileSize = 2048, FileMailboxId = (int)LantavoMailboxGroup.Network, FinishedAt = new DateTime(2026, 12, 3, 14, 5, 6) } };
                var page = new LantavoJobPage();
                page.JobAreas.Add(new LantavoJobArea { AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 1000, 500) });
                file.JobPages.Add(page);
                item.JobFiles.Add(file);
            }

            // A bare job file added after the named ones; the line counts above expect it to add
            // no line.
            item.JobFiles.Add(new LantavoJobFile());
            return item;
        }

        private static string[] Run(LantavoJobItem item, LantavoUnitSystem units, int runs)
        {
            // A unique folder per run keeps one run from reading another's log file.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                var manager = new Manager(folder, units);
                for (var i = 0; i < runs; i++)
                {
                    manager.DoScanAccounting(item);
                }

                var now = DateTime.Now;
                // The log name is STF, the invariant-culture month abbreviation, the two-digit
                // year and .Log, built from the time after the runs.
                return File.ReadAllLines(Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "STF{0:MMM}{1}.Log", now, now.Year % 100)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static string[] Fields(string line)
        {
            // Drops the outer quotes and splits on the quote-comma-quote separators; doubled
            // quotes inside a field stay as they are.
            return line.Substring(1, line.Length - 2).Split(new[] { "\",\"" }, StringSplitOptions.None);
        }

        private class Manager : LantavoAccountingLogManagerBase
        {
            public Manager(string folder, LantavoUnitSystem units) : base(new Provider())
            {
                WorkingDirectory = folder;
                CurrentUnitSystem = units;
            }

            /// <summary>
            /// Mailbox ids are cast straight to LantavoMailboxGroup, so a test picks the group
            /// through the id it sets.
            /// </summary>
            protected override LantavoMailboxGroup GetMailBoxGroup(int mailboxId)
            {
                return (LantavoMailboxGroup)mailboxId;
            }
        }

        private class Provider : ILantavoUserAccountingProvider
        {
            /// <summary>
            /// Only tags 1 and 2 exist, matching the two accounting values Job adds, which the
            /// first test finds in columns 7 and 8.
            /// </summary>
            public IEnumerable<LantavoAccountingTag> Tags => new[] { new LantavoAccountingTag { Id = 1 }, new LantavoAccountingTag { Id = 2 } };

            public LantavoUser GetUserById(int userId)
            {
                // Only user 7 resolves to a user; any other id gives null, which the unknown-user
                // test relies on.
                return userId == 7 ? new LantavoUser { DisplayName = "Anna Berg" } : null;
            }
        }
    }
}
