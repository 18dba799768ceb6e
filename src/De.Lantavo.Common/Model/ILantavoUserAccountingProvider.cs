/*
 * Supplies accounting tags and looks up users by id; the example's provider gives no tags and null
 * for each id.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public interface ILantavoUserAccountingProvider
    {
        IEnumerable<LantavoAccountingTag> Tags { get; }

        LantavoUser GetUserById(int userId);
    }
}
