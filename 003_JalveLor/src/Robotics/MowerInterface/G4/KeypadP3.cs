/*
 * Handles a keypad on a dedicated HMI node that reports keys as small numeric codes, and sends
 * every device command to that node. GetKeypadKey reads lastPressedKey as a nullable double and
 * maps it through GetKey. Readiness comes from the mower state returned by mowerStateFunc, not
 * from the keypad.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Required for G4 mower")]
public class KeypadP3(Func<Task<MowerState>> mowerStateFunc,SendHelper sendHelper,MowerNode hmiNode) : NoCacheComponentBase(sendHelper), IKeypad, IComponentReady
{
    private const string KeypadTestMessage = "Hmi.SetEnabled(enabled:{0})";
    private const string InterfaceDataMessage = "Hmi.GetLastPressedKey()";
    private const string KeyboardValue = "lastPressedKey";
    private const int KeypadStartValue = 0;
    private const int KeypadStopValue = 1;
    private readonly MowerNode _hmiNode = hmiNode;

    public async Task<bool> StartKeypadTest()
    {
        // Starting the test sends enabled:0 and stopping it sends enabled:1, both to the HMI node.
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStartValue), _hmiNode);
        return !response.Failed;
    }

    public async Task<bool> StopKeypadTest()
    {
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStopValue), _hmiNode);
        return !response.Failed;
    }

    public async Task<KeypadKey> GetKeypadKey(bool cached = true)
    {
        var itemValue = await SendHelper.Get<double?>(InterfaceDataMessage, KeyboardValue, _hmiNode);
        return GetKey(itemValue);
    }

    public async Task<ReadyState> GetReadyState()
    {
        // Each call awaits fresh mower state. For example, an unlocked mower with an active stop
        // button returns Available alone.
        var state = await mowerStateFunc();
        var readyState = ReadyState.Available;
        if(state.Locked)
        {
            readyState |= ReadyState.Locked;
        }
        if(!state.StopButtonActive)
        {
            readyState |= ReadyState.StopButtonInactive;
        }
        return readyState;
    }

    /// <summary>
    /// Codes 0 to 5 map to Power, Start, Bluetooth, Ok, Park and Menu, in that order. A null value,
    /// a fractional value such as 2.5, or any other code gives Empty.
    /// </summary>
    private static KeypadKey GetKey(double? itemValue)
    {
        if(itemValue is { } value)
        {
            return value switch
            {
                0 => KeypadKey.Power,
                1 => KeypadKey.Start,
                2 => KeypadKey.Bluetooth,
                3 => KeypadKey.Ok,
                4 => KeypadKey.Park,
                5 => KeypadKey.Menu,
                _ => KeypadKey.Empty
            };
        }

        return KeypadKey.Empty;
    }
}
