/*
 * A contract for queueing graphics commands from parameter objects, with or without a reference
 * id, and for raising events when a command finishes or fails.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    public interface ILantavoGraphicsCoreCommandManager
    {
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        void AddCommandFromParameter(LantavoGffCommandParameter parameter);

        void AddCommandFromParameter(LantavoGffCommandParameter parameter, long referenceId);
    }
}
