/*
 * CalculateImageHistogram is an alias of Histogram; both are 0 and compare equal.
 */
namespace De.Lantavo.GraphicsEngine
{
    public enum LantavoGffCommandType
    {
        Histogram = 0,
        CalculateImageHistogram = Histogram,
        EngineCall = 1
    }
}
