/*
 * The four colorant colours, with Black first at value 0.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoColorantColor
    {
        Black,
        Cyan,
        Magenta,
        Yellow
    }
}
