/*
 * Empty marker interface; it declares no members to implement.
 */
namespace De.Lantavo.Common.Model
{
    public interface ILantavoTarget
    {
    }
}
