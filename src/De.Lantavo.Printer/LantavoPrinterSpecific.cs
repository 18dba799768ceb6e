/*
 * Wraps the printer-specific state, created together with this object.
 */
namespace De.Lantavo.Printer
{
    public class LantavoPrinterSpecific
    {
        public LantavoPrinterStateOpenApi PrinterStatePrinterSpecificOpenApi { get; set; } = new LantavoPrinterStateOpenApi();
    }
}
