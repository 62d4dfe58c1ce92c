using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Beeper and alarm through the hardware control commands; the sound type is sent as its number
/// and Off stops the sound.
/// </summary>
public class SoundUnit : ComponentBase, ISoundUnit
{
    private const string BeeperMessage = "HardwareControl.Beeper(beeper:{0})";
    private const string AlarmMessage = "HardwareControl.Alarm(alarm:{0})";

    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public SoundUnit(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        _mowerStateFunc = mowerStateFunc;
    }

    public async Task StartBeeper(SoundType soundType) =>
        await SendHelper.ExecFunction(string.Format(BeeperMessage, (int)soundType));

    public async Task StartAlarm(SoundType soundType) =>
        await SendHelper.ExecFunction(string.Format(AlarmMessage, (int)soundType));

    public Task StopBeeper() => StartBeeper(SoundType.Off);

    public Task StopAlarm() => StartAlarm(SoundType.Off);

    /// <summary>
    /// Available, with Locked added when the mower is locked.
    /// </summary>
    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc();
        var readyState = ReadyState.Available;
        if (mowerState.Locked) readyState |= ReadyState.Locked;
        return readyState;
    }
}
