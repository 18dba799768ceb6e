/*
 * Event data for a finished or failed command: the command, its result object, which callers cast
 * according to the command type, and a log file path, all fixed at construction.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    public sealed class LantavoExecutingCommandEventArgs : EventArgs
    {
        public LantavoExecutingCommandEventArgs(LantavoGffCommand command, object result, string logFile)
        {
            Command = command;
            Result = result;
            LogFile = logFile;
        }

        public LantavoGffCommand Command { get; }

        /// <summary>The command's result (a LantavoHistogram for histogram commands), or null.</summary>
        public object Result { get; }

        public string LogFile { get; }
    }
}
