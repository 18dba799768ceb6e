/*
 * A page detail subtype that adds no members; only its type sets it apart.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPostscriptPageDetail : LantavoPageDetail
    {
    }
}
