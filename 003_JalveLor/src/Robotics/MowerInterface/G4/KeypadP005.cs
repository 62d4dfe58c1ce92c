/*
 * Handles a keypad that reports keys as text. It switches the keypad's test mode on and off, reads
 * the last pressed key as a string, and reports readiness. Device commands go through SendHelper
 * without an explicit node. Readiness is taken from the mowerStateFunc delegate, not from the
 * keypad.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Required for G4 mower")]
public class KeypadP005(Func<Task<MowerState>> mowerStateFunc,SendHelper sendHelper) : NoCacheComponentBase(sendHelper), IKeypad, IComponentReady
{
    private const string KeypadTestMessage = "Hmi.SetEnabled(enabled:{0})";
    private const string InterfaceDataMessage = "Hmi.GetLastPressedKey()";
    private const string KeyboardValue = "lastPressedKey";
    private const int KeypadStartValue = 0;
    private const int KeypadStopValue = 1;

    public async Task<bool> StartKeypadTest()
    {
        // Starting the test sends enabled:0, and stopping it sends enabled:1.
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStartValue));
        return !response.Failed;
    }

    public async Task<bool> StopKeypadTest()
    {
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStopValue));
        return !response.Failed;
    }

    public async Task<KeypadKey> GetKeypadKey(bool cached = true)
    {
        var keyValue = await SendHelper.GetString(InterfaceDataMessage, KeyboardValue);
        return GetKey(keyValue);
    }

    /// <summary>
    /// Flags accumulate on top of Available. For example, a locked mower whose stop button is
    /// inactive yields Available | Locked | StopButtonInactive.
    /// </summary>
    public async Task<ReadyState> GetReadyState()
    {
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
    /// Matching is case-insensitive through ToLower, so CONFIRM also gives Ok. Both schedule and
    /// secondary area give Menu, and any unknown text gives Empty.
    /// </summary>
    private static KeypadKey GetKey(string keyValue)
    {
        return keyValue.ToLower() switch
        {
            "confirm" => KeypadKey.Ok,
            "start" => KeypadKey.Start,
            "on" => KeypadKey.Power,
            "schedule" or "secondary area" => KeypadKey.Menu,
            "play" => KeypadKey.Play,
            "park" => KeypadKey.Park,
            "spot cutting" => KeypadKey.SpotCut,
            _ => KeypadKey.Empty
        };
    }
}
