/*
 * Declares control of an offline server: start it by type, stop it, check whether it runs, and
 * read static server data.
 */
using De.Lantavo.Common.Model;

namespace De.DalnoVel
{
    public interface ILantavoOfflineServerMarshal
    {
        bool IsOfflineServerRunning
        {
            get;
        }

        void StartOfflineServer(LantavoServerType serverType, string fileNameAppendage);
        void StopOfflineServer();
        ILantavoServerStaticData GetStaticData(bool isOfflineServer);
    }
}
