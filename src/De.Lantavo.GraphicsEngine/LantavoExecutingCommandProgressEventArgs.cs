/*
 * Progress event data that carries only the command making progress, fixed at construction.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    public sealed class LantavoExecutingCommandProgressEventArgs : EventArgs
    {
        public LantavoExecutingCommandProgressEventArgs(LantavoGffCommand command)
        {
            Command = command;
        }

        public LantavoGffCommand Command { get; }
    }
}
