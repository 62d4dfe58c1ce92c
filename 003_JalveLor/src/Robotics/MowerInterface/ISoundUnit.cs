using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface to the mower's Sound Unit
/// </summary>
public interface ISoundUnit : IComponentReady
{
    /// <summary>
    ///     Starts beeper of with a sound pattern
    /// </summary>
    /// <returns>The beeper.</returns>
    /// <param name="soundType">Sound type.</param>
    public Task StartBeeper(SoundType soundType);

    /// <summary>
    ///     Starts alarm with a sound pattern
    /// </summary>
    /// <returns>The alarm.</returns>
    /// <param name="soundType">Sound type.</param>
    public Task StartAlarm(SoundType soundType);

    /// <summary>
    ///     Stops the beeper immediately
    /// </summary>
    public Task StopBeeper();

    /// <summary>
    ///     Stops the alarm.
    /// </summary>
    /// <returns>The alarm.</returns>
    public Task StopAlarm();
}
