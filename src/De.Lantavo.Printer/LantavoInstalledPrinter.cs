/*
 * An installed printer used as a target: a display name plus a state info object created with it.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    public class LantavoInstalledPrinter : ILantavoTarget
    {
        public string DisplayName { get; set; }

        public LantavoPrinterStateInfo PrinterStateInfo { get; set; } = new LantavoPrinterStateInfo();
    }
}
