/*
 * Holds the length unit of one measuring system, set once in the constructor.
 */
namespace De.Lantavo.Common.Localization
{
    public class LantavoUnitSystemInfo
    {
        public LantavoUnitSystemInfo(LantavoUnitInfo length)
        {
            Length = length;
        }

        public LantavoUnitInfo Length { get; private set; }
    }
}
