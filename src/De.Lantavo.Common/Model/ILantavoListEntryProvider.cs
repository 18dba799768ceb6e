/*
 * Empty generic interface that declares no members; implementing it adds nothing to a class.
 */
namespace De.Lantavo.Common.Model
{
    public interface ILantavoListEntryProvider<T>
    {
    }
}
