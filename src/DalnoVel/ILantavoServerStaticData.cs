/*
 * Declares read-only server settings: directories for the database, resources and system and user
 * images; file name prefixes with enable flags for system and user files; an activation prefix;
 * the presets file version with preset base names keyed by string; and informational lines.
 */
using System.Collections.Generic;

namespace De.DalnoVel
{
    public interface ILantavoServerStaticData
    {
        string DatabaseDirectory
        {
            get;
        }
        string ResourceDirectory
        {
            get;
        }
        string SystemImagesDirectory
        {
            get;
        }
        string UserImagesDirectory
        {
            get;
        }
        string SystemFileNamePrefix
        {
            get;
        }
        string UserFileNamePrefix
        {
            get;
        }
        bool SystemFileEnabled
        {
            get;
        }
        bool UserFileEnabled
        {
            get;
        }
        string ActivationFileNamePrefix
        {
            get;
        }
        int PresetsFileVersion
        {
            get;
        }
        IReadOnlyDictionary<string, string> PresetFileBaseNames
        {
            get;
        }
        IList<string> InfoLines
        {
            get;
        }
    }
}
