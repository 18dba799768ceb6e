/*
 * Rotation choices: four fixed angles, then Auto and ByRatio.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoRotation
    {
        Rotation0Backward,
        Rotation90Backward,
        Rotation180Backward,
        Rotation270Backward,
        Auto,
        ByRatio
    }
}
