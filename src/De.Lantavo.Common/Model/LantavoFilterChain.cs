/*
 * Filter chain with one black and white point filter, created on construction.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFilterChain
    {
        public LantavoFilterBlackWhitePoint BlackWhitePoint { get; set; } = new LantavoFilterBlackWhitePoint();
    }
}
