/*
 * Sends display hardware commands to the mower and reports its readiness. The backlight is
 * switched by sending "1" or "0", and test patterns are mapped from the enumeration to "0", "1" or
 * "2". Component details come from a DisplayComponent built in the constructor with the same
 * sender and cache settings.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G3.Components;

namespace JalveLor.Robotics.MowerInterface.G3;

public class Display : ComponentBase, IDisplay, IComponentReady {
    private const string SetBackLightMessage = "HardwareControl.Backlight(backlight: {0})";
    private const string DisplayTestPatternMessage = "HardwareControl.DisplayTestPattern(testPattern:{0})";
    private const string BackLightOnState = "1";
    private const string BackLightOffState = "0";

    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public Display(Func<Task<MowerState>> mowerStateFunc, MowerInfo mowerInfo, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter) {
        ComponentInfo = new DisplayComponent(mowerInfo, sendHelper, cacheEnabled, expiresAfter);
        _mowerStateFunc = mowerStateFunc;
    }

    public IComponentInfo ComponentInfo { get; }

    public async Task<bool> SetBackLightOn() {
        return (await SendHelper.ExecFunction(string.Format(SetBackLightMessage, BackLightOnState))).Failed == false;
    }

    public async Task<bool> SetBackLightOff() {
        return (await SendHelper.ExecFunction(string.Format(SetBackLightMessage, BackLightOffState))).Failed == false;
    }

    public async Task<bool> SetTestPattern(DisplayTestPattern testPattern) {
        return (await SendHelper.ExecFunction(string.Format(DisplayTestPatternMessage, GetTestPatternValue(testPattern)))).Failed == false;
    }

    public async Task<ReadyState> GetReadyState() {
        var mowerState = await _mowerStateFunc();
        var readyState = ReadyState.Available;
        if (mowerState.Locked) {
            readyState |= ReadyState.Locked;
        }

        // Unlike the motor components, the display flags the case where the stop button is not
        // active, adding StopButtonInactive.
        if (!mowerState.StopButtonActive) {
            readyState |= ReadyState.StopButtonInactive;
        }
        return readyState;
    }

    /// <summary>
    /// An enumeration value outside the three mapped patterns throws ArgumentOutOfRangeException
    /// before any command is sent.
    /// </summary>
    private string GetTestPatternValue(DisplayTestPattern testPattern) {
        return testPattern switch {
            DisplayTestPattern.Normal => "0",
            DisplayTestPattern.LightAllPixels => "1",
            DisplayTestPattern.DimAllPixels => "2",
            _ => throw new ArgumentOutOfRangeException(nameof(testPattern), testPattern, null 
)
         };
     }
}
