/*
 * Holds one interpreted command as read-only values: its state, the command text actually used,
 * and an optional node name.
 */
namespace JalveLor.RalretraServer;

internal class InterpretedCommand
{
    public InterpretedCommand(
        CommandState commandState,
        string actualCommand,
        string nodeName = null)
    {
        CommandState = commandState;
        ActualCommand = actualCommand;
        // NodeName stays null when the caller leaves out the optional argument.
        NodeName = nodeName;
    }

    public string ActualCommand { get; }
    public string NodeName { get; }
    public CommandState CommandState { get; }
}
