/*
 * One accounting value stored as text, tied to a tag through TagId.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoAccountingValue
    {
        public int TagId { get; set; }

        public string Value { get; set; }
    }
}
