/*
 * Holds colour exchanges in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoFilterColorExchange
    {
        public List<LantavoColorExchange> ColorExchanges { get; set; } = new List<LantavoColorExchange>();
    }
}
