/*
 * Handles a keypad that reports keys as text, using the Hmi enable and last-pressed-key commands
 * without an explicit node. Key names are turned into KeypadKey values. Readiness is taken from
 * the mower state returned by mowerStateFunc.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

public class KeypadP14(Func<Task<MowerState>> mowerStateFunc,SendHelper sendHelper) : NoCacheComponentBase(sendHelper), IKeypad, IComponentReady
{
    private const string KeypadTestMessage = "Hmi.SetEnabled(enabled:{0})";
    private const string InterfaceDataMessage = "Hmi.GetLastPressedKey()";
    private const string KeyboardValue = "lastPressedKey";
    private const int KeypadStartValue = 0;
    private const int KeypadStopValue = 1;

    public async Task<bool> StartKeypadTest()
    {
        // The enable flag is sent as 0 to start the test and as 1 to stop it.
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

    public async Task<ReadyState> GetReadyState()
    {
        // Each call awaits fresh state. Locked adds the Locked flag, and an inactive stop button
        // adds StopButtonInactive.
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
    /// Lower-cases the reply before matching, so Park and PARK both give Park. This keypad has its
    /// own names, such as pairing and spot cut, and secondary area maps to SecondaryArea rather
    /// than to Menu. Anything else gives Empty.
    /// </summary>
    private static KeypadKey GetKey(string keyValue)
    {
        return keyValue.ToLower() switch
        {
            "on" => KeypadKey.Power,
            "pairing" => KeypadKey.Pairing,
            "play" => KeypadKey.Play,
            "secondary area" => KeypadKey.SecondaryArea,
            "confirm" => KeypadKey.Ok,
            "spot cut" => KeypadKey.SpotCut,
            "park" => KeypadKey.Park,
            _ => KeypadKey.Empty
        };
    }
}
