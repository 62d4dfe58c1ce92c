using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
/// Angles are in degrees; null means the reading was unavailable.
/// </summary>
public interface ITiltSensor
{
    /// <summary>
    ///     Gets the roll of the mower in degrees
    /// </summary>
    public Task<float?> GetRoll(bool cached = true);

    /// <summary>
    ///     Gets the pitch of the mower in degrees
    /// </summary>
    public Task<float?> GetPitch(bool cached = true);

    /// <summary>
    ///     Gets the yaw of the mower in degrees
    /// </summary>
    public Task<float?> GetYaw(bool cached = true);

    /// <summary>
    ///     Gets whether the mower has been turned upside down
    /// </summary>
    public Task<bool?> GetIsUpsideDown(bool cached = true);

    /// <summary>
    ///     Starts calibration of this tilt sensor.
    /// </summary>
    public Task<bool> Calibrate();

    /// <summary>
    ///     Awaits calibration from the mower
    /// </summary>
    /// <param name="timeoutMs">Time to wait for calibration in milliseconds</param>
    public Task WaitForCalibration(uint timeoutMs = 5000, CancellationToken token = default);
}
