/*
 * Accounting tag identified only by its numeric id.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoAccountingTag
    {
        public int Id { get; set; }
    }
}
