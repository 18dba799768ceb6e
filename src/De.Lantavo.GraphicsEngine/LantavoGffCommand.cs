/*
 * Pairs a command parameter with a reference id. The command type is read through from the
 * parameter, so the two can never disagree.
 */
namespace De.Lantavo.GraphicsEngine
{
    public sealed class LantavoGffCommand
    {
        public LantavoGffCommand(LantavoGffCommandParameter commandParameter, long referenceId)
        {
            CommandParameter = commandParameter;
            ReferenceId = referenceId;
        }

        public LantavoGffCommandType CommandType
        {
            get { return CommandParameter.CommandType; }
        }

        public LantavoGffCommandParameter CommandParameter { get; }

        public long ReferenceId { get; }
    }
}
