/*
 * Works out a target file name with the format's default extension, optionally numbered to avoid
 * names already in the destination folder. It also builds a unique temporary path in the system
 * temp folder with the same extension.
 */
using System;
using System.Globalization;
using System.IO;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Mailbox
{
    public class LantavoMailboxUploadHelper
    {
        public LantavoMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, bool doIncrementFileName)
        {
            // Leading dots are trimmed so the name never gets two: ".pdf" and "pdf" both give
            // scan.pdf.
            string extension = (fileFormatSetting.DefaultExtension ?? string.Empty).TrimStart('.');
            FinalFileNameWithExtension = fileName + "." + extension;

            // with incrementing: the first of name_0001, name_0002, ... not yet in the folder
            if (doIncrementFileName)
            {
                int counter = 0;
                do
                {
                    counter++;
                    FinalFileNameWithExtension = string.Format(CultureInfo.InvariantCulture, "{0}_{1:0000}.{2}", fileName, counter, extension);
                }
                while (File.Exists(Path.Combine(fileDestinationFolder ?? string.Empty, FinalFileNameWithExtension)));
            }

            // A random GUID without dashes names the temporary file, so separate uploads don't
            // clash.
            TemporaryFullFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension);
        }

        public string FinalFileNameWithExtension { get; private set; }

        public string TemporaryFullFilePath { get; private set; }
    }
}
