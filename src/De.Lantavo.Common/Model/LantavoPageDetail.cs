/*
 * Base page data: a page size that starts as zero by zero, not null.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPageDetail
    {
        public LantavoMillimeterSize Size { get; set; } = new LantavoMillimeterSize();
    }
}
