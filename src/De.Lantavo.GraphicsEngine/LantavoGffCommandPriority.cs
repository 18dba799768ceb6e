/*
 * Two priorities; Background is 0, the default.
 */
namespace De.Lantavo.GraphicsEngine
{
    public enum LantavoGffCommandPriority
    {
        Background,
        High
    }
}
