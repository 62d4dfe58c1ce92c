/*
 * Connects the jog wheel on the main node to .NET events. SubscribeToEvents asks the node to send
 * all jog wheel events. HandleEvent turns the names of incoming commands into JogWheelRotated or
 * JogWheelPressed notifications. SetTestMode switches the display between its test pattern and its
 * normal state.
 */
using JalveLor.Robotics.MowerInterface.Events;
using System;
using System.Threading.Tasks;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

public class JogWheel : NoCacheComponentBase, IJogWheel, IEventComponent
{
    private const string SubscribeAllEventsMessage = "JogWheel.SubscribeAllEvents()";
    private const string DisplayTestPatternMessage = "Hmi.DisplayTestPattern(enable:{0})";
    private const string RotatedClockwiseEventValue = "JogWheelRalretraEventClockwise";
    private const string RotatedCounterClockwiseEventValue = "JogWheelRalretraEventCounterClockwise";
    private const string ClickedEventValue = "JogWheelRalretraEventClick";
    private const int DisplayNormalState = 0;
    private const int DisplayTestState = 1;
    private readonly MowerNode _mainNode;

    public JogWheel(SendHelper sendHelper,MowerNode mainNode) : base(sendHelper)
    {
        _mainNode = mainNode;
    }

    public event EventHandler<JogWheelRotatedEventArgs>? JogWheelRotated;
    public event EventHandler<JogWheelPressedEventArgs>? JogWheelPressed;

    public async Task<bool> SubscribeToEvents()
    {
        var response = await SendHelper.ExecFunction(SubscribeAllEventsMessage, _mainNode);
        // Success is simply the negation of the response's Failed flag; the content of the reply
        // is not inspected.
        return !response.Failed;
    }

    public async Task<bool> SetTestMode(bool testModeEnabled)
    {
        // Passing true sends enable:1 for the test pattern, and passing false sends enable:0.
        var value = testModeEnabled ? DisplayTestState : DisplayNormalState;
        var response = await SendHelper.ExecFunction(string.Format(DisplayTestPatternMessage, value), _mainNode);
        return !response.Failed;
    }

    // ReSharper disable once UnusedParameter.Local
    public void HandleEvent(string family, string command, IResponse e)
    {
        // Only the command name is matched, and unknown commands are ignored. With no subscribers,
        // the null-conditional Invoke does nothing. The rotated event args carry true for
        // clockwise and false for counter-clockwise.
        switch (command)
        {
            case RotatedClockwiseEventValue:
                JogWheelRotated?.Invoke(this, new JogWheelRotatedEventArgs(true));
                break;
            case RotatedCounterClockwiseEventValue:
                JogWheelRotated?.Invoke(this, new JogWheelRotatedEventArgs(false));
                break;
            case ClickedEventValue:
                JogWheelPressed?.Invoke(this,new JogWheelPressedEventArgs());
                break;
        }
    }
}
