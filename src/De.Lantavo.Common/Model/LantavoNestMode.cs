/*
 * Nesting choices; Off is 0, the value of an unset setting.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoNestMode
    {
        Off,
        NestTogether,
        PerObject
    }
}
