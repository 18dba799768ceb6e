/*
 * Base of all command parameters: the subtype's constructor sets the type, priority, caller's tag
 * object and optional progress handler once, and they are read-only afterwards. Each subtype adds
 * the data for its own command type.
 */
using System;

namespace De.Lantavo.GraphicsEngine
{
    public abstract class LantavoGffCommandParameter
    {
        protected LantavoGffCommandParameter(LantavoGffCommandType commandType, LantavoGffCommandPriority priority, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressChanged)
        {
            CommandType = commandType;
            Priority = priority;
            Tag = tag;
            ProgressChanged = progressChanged;
        }

        public LantavoGffCommandType CommandType { get; }

        public LantavoGffCommandPriority Priority { get; }

        public object Tag { get; }

        /// <summary>Called by the engine when the command makes progress; may be null.</summary>
        public EventHandler<LantavoExecutingCommandProgressEventArgs> ProgressChanged { get; }
    }
}
