/*
 * Printer state: product info and printer-specific data, both created with the object.
 */
namespace De.Lantavo.Printer
{
    public class LantavoPrinterStateInfo
    {
        public LantavoProductInfo ProductInfo { get; set; } = new LantavoProductInfo();

        public LantavoPrinterSpecific PrinterSpecific { get; set; } = new LantavoPrinterSpecific();
    }
}
