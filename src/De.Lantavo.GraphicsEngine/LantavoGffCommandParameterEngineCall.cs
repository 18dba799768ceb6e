/*
 * Parameters of an engine call: the caller chooses the command type and passes read and write
 * setup strings, such as those built by LantavoGraphicsEngineParameterConverter, which are stored
 * unchanged.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    public sealed class LantavoGffCommandParameterEngineCall : LantavoGffCommandParameter
    {
        public LantavoGffCommandParameterEngineCall(
            LantavoGffCommandType commandType,
            LantavoGffCommandPriority priority,
            string setupRead,
            string setupWrite,
            object tag,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressChanged)
            : base(commandType, priority, tag, progressChanged)
        {
            SetupRead = setupRead;
            SetupWrite = setupWrite;
        }

        public string SetupRead { get; }

        public string SetupWrite { get; }
    }
}
