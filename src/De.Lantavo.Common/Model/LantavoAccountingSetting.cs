/*
 * Holds a user id and that user's accounting values; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoAccountingSetting
    {
        public int UserId { get; set; }

        public List<LantavoAccountingValue> AccountingValues { get; set; } = new List<LantavoAccountingValue>();
    }
}
