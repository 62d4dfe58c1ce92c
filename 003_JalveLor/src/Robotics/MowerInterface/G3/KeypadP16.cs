/*
 * Reads the key last reported in the mower's user-interface data, runs the keypad hardware test
 * and reports readiness from the mower state. The keyboard field is stored as a number in a
 * cache-marked property that RenewCache refills from a GetAll reply. GetKeypadKey maps that number
 * to a KeypadKey by treating it as a character code. The start and stop test commands share one
 * format string and report success when the reply is not marked failed.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class KeypadP16 : ComponentBase, IKeypad, IComponentReady
{
    /// <summary>
    /// The {0} placeholder takes 1 to start the test and 2 to stop it.
    /// </summary>
    private const string KeypadTestMessage = "HardwareControl.KeyboardTest(keyboard:{0})";
    private const string InterfaceDataMessage = "RealTimeData.GetUserinterfaceData()";
    private const string KeyboardValue = "keyboard";

    private const int KeypadStartValue = 1;
    private const int KeypadStopValue = 2;

    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public KeypadP16(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled,
        expiresAfter)
    {
        _mowerStateFunc = mowerStateFunc;
    }

    /// <summary>
    /// Holds the key's numeric character code, for example 65 for 'A'.
    /// </summary>
    [CacheInclude] protected double? KeyValue { get; set; }

    public async Task<bool> StartKeypadTest()
    {
        var parameters = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStartValue));
        // Returns true whenever the reply is not flagged as failed.
        return !parameters.Failed;
    }

    public async Task<bool> StopKeypadTest()
    {
        var parameters = await SendHelper.ExecFunction(string.Format(KeypadTestMessage, KeypadStopValue));
        return !parameters.Failed;
    }

    public async Task<KeypadKey> GetKeypadKey(bool cached = true)
    {
        var keyItem = (double?)await GetPropertyValue(nameof(KeyValue), InterfaceDataMessage, KeyboardValue, cached: cached);
        return GetKey(keyItem);
    }

    /// <summary>
    /// Starts from Available and adds a flag for each blocking condition in the freshly fetched
    /// mower state.
    /// </summary>
    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc();

        var readyState = ReadyState.Available;

        if (mowerState.Locked)
        {
            readyState |= ReadyState.Locked;
        }

        // A locked mower whose stop button is not active reports Available | Locked |
        // StopButtonInactive.
        if (!mowerState.StopButtonActive)
        {
            readyState |= ReadyState.StopButtonInactive;
        }

        return readyState;
    }

    public override async Task RenewCache()
    {
        await RenewKeypadCache();
    }

    /// <summary>
    /// The char constants compare as their numeric codes: 48 matches '0' and gives Zero, 65 matches
    /// 'A' and gives Start, and 255 gives ReleaseKeys. Null and any unlisted code return Empty.
    /// </summary>
    private static KeypadKey GetKey(double? itemValue)
    {
        if (itemValue.HasValue)
        {
            switch (itemValue)
            {
                case '0':
                    return KeypadKey.Zero;
                case '1':
                    return KeypadKey.One;
                case '2':
                    return KeypadKey.Two;
                case '3':
                    return KeypadKey.Three;
                case '4':
                    return KeypadKey.Four;
                case '5':
                    return KeypadKey.Five;
                case '6':
                    return KeypadKey.Six;
                case '7':
                    return KeypadKey.Seven;
                case '8':
                    return KeypadKey.Eight;
                case '9':
                    return KeypadKey.Nine;
                case 'A':
                    return KeypadKey.Start;
                case 'B':
                    return KeypadKey.Left;
                case 'C':
                    return KeypadKey.Up;
                case 'D':
                    return KeypadKey.Right;
                case 'E':
                    return KeypadKey.Down;
                case 'F':
                    return KeypadKey.Menu;
                case 'G':
                    return KeypadKey.Park;
                case 'H':
                    return KeypadKey.Back;
                case 'I':
                    return KeypadKey.Ok;
                case 'J':
                    return KeypadKey.Mode;
                case 'K':
                    return KeypadKey.Power;
                case 'M':
                    return KeypadKey.Home;
                case 'N':
                    return KeypadKey.Timer;
                case 'O':
                    return KeypadKey.Special;
                case (char)0xFF:
                    return KeypadKey.ReleaseKeys;
            }
        }
        return KeypadKey.Empty;
    }
    
    private async Task RenewKeypadCache()
    {
        var parameters = await SendHelper.GetAll(InterfaceDataMessage);
        if (parameters.TryGetValue(KeyboardValue, out var keyBoardResult))
        {
            KeyValue = Convert.ToDouble(keyBoardResult.Value);
        }
        else
        {
            KeyValue = null;
        }
    }
}
