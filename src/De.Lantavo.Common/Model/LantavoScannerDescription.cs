/*
 * Holds a scanner's device name as its only data.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoScannerDescription
    {
        public string DeviceName { get; set; }
    }
}
