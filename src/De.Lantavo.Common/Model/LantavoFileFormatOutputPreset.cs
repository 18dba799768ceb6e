/*
 * Empty class with no data; the example uses it only as a type argument.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFileFormatOutputPreset
    {
    }
}
