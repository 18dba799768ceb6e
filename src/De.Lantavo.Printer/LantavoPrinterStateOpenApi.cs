/*
 * Holds the printer counters, created together with this object.
 */
namespace De.Lantavo.Printer
{
    public class LantavoPrinterStateOpenApi
    {
        public LantavoPrinterCounter Counter { get; set; } = new LantavoPrinterCounter();
    }
}
