/*
 * Handles a keypad that reports keys as numeric codes through the G3StyleIrs command set, sent
 * without an explicit node. StartKeypadTest sends keyboard:1 and StopKeypadTest sends keyboard:2.
 * GetKeypadKey reads pressedKey from the user interface data as a nullable double and translates
 * it with a fixed code table. Readiness is derived from the mower state returned by
 * mowerStateFunc.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

public class KeypadP16(Func<Task<MowerState>> mowerStateFunc,SendHelper sendHelper,bool cacheEnabled, TimeSpan expiresAfter) : NoCacheComponentBase(sendHelper), IKeypad, IComponentReady
{
    private const string KeypadTestMessage = "G3StyleIrsHardwareControl.KeyboardTest(keyboard:{0})";
    private const string InterfaceDataMessage = "G3StyleIrsRealTimeData.GetUserInterfaceData()";
    private const string KeyboardValue = "pressedKey";
    private const int KeypadStartValue = 1;
    private const int KeypadStopValue = 2;

    public async Task<bool> StartKeypadTest()
    {
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStartValue));
        return !response.Failed;
    }

    public async Task<bool> StopKeypadTest()
    {
        var response = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStopValue));
        return !response.Failed;
    }

    [SuppressMessage("Style",
        "IDE0072:Add missing cases",
        Justification = "Don't add missing ones because not all buttons sets are on all mowers, they are just lumped together.")]
    public async Task<KeypadKey> GetKeypadKey(bool cached = true)
    {
        // The value is read as double?, and a null result ends up as Empty in GetKey.
        var itemValue = await SendHelper.Get<double?>(InterfaceDataMessage, KeyboardValue);
        return GetKey(itemValue);
    }

    public async Task<ReadyState> GetReadyState()
    {
        // A fresh state is awaited on each call; Locked and an inactive stop button each add their
        // own flag on top of Available.
        var state = await mowerStateFunc();
        var readyState = ReadyState.Available;
        if (state.Locked)
        {
            readyState |= ReadyState.Locked;
        }
        if (!state.StopButtonActive)
        {
            readyState |= ReadyState.StopButtonInactive;
        }
        return readyState;
    }

    /// <summary>
    /// Converts a key code: 48 through 57 give Zero through Nine, and 65 through 79 give the named
    /// keys. Code 76 has no entry and so gives Empty. Code 255 gives ReleaseKeys.
    /// </summary>
    [SuppressMessage("Style",
        "IDE0072:Add missing cases",
        Justification = "Don't add missing ones because not all buttons sets are on all mowers, they are just lumped together.")]
    private static KeypadKey GetKey(double? itemValue)
    {
        if (itemValue is { } value)
        {
            // Constant patterns on a double match exact values only, so 73.0 gives Ok, while 73.5
            // or any unlisted code gives Empty.
            return value switch
            {
                48 => KeypadKey.Zero,
                49 => KeypadKey.One,
                50 => KeypadKey.Two,
                51 => KeypadKey.Three,
                52 => KeypadKey.Four,
                53 => KeypadKey.Five,
                54 => KeypadKey.Six,
                55 => KeypadKey.Seven,
                56 => KeypadKey.Eight,
                57 => KeypadKey.Nine,
                65 => KeypadKey.Start,
                66 => KeypadKey.Left,
                67 => KeypadKey.Up,
                68 => KeypadKey.Right,
                69 => KeypadKey.Down,
                70 => KeypadKey.Menu,
                71 => KeypadKey.Park,
                72 => KeypadKey.Back,
                73 => KeypadKey.Ok,
                74 => KeypadKey.Mode,
                75 => KeypadKey.Power,
                77 => KeypadKey.Home,
                78 => KeypadKey.Timer,
                79 => KeypadKey.Special,
                255 => KeypadKey.ReleaseKeys,
                _ => KeypadKey.Empty,
            };
        }

        // Reached only when the code is null.
        return KeypadKey.Empty;
    }
}
