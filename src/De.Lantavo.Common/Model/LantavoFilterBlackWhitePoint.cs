/*
 * Black and white filter points, each a new LantavoFilterPoint at the start.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFilterBlackWhitePoint
    {
        public LantavoFilterPoint BlackPoint { get; set; } = new LantavoFilterPoint();

        public LantavoFilterPoint WhitePoint { get; set; } = new LantavoFilterPoint();
    }
}
