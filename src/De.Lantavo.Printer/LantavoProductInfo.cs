/*
 * Holds a product's serial number as text, its only data.
 */
namespace De.Lantavo.Printer
{
    public class LantavoProductInfo
    {
        public string SerialNumber { get; set; }
    }
}
