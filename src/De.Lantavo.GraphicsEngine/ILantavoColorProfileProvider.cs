/*
 * Maps a profile name to a file path; the parameter converter uses it for ICC input profiles.
 */
namespace De.Lantavo.GraphicsEngine
{
    public interface ILantavoColorProfileProvider
    {
        string GetProfilePath(string profileName);
    }
}
