using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the Lift sensors of a mower
/// </summary>
public interface ILiftSensor
{
    /// <summary>
    ///     Gets a value indicating if the corresponding mower is lifted.
    /// </summary>
    /// <value><c>true</c> if the mower is lifted; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsLifted(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the corresponding lift sensor is calibrated or not.
    /// </summary>
    /// <value><c>true</c> if the sensor is calibrated; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsCalibrated(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the corresponding lift sensor is currently being calibrated or not.
    /// </summary>
    /// <value><c>true</c> if the sensor is calibrating; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsCalibrating(bool cached = true);

    /// <summary>
    ///     Starts calibration of the corresponding lift sensor.
    /// </summary>
    public Task<bool> Calibrate(bool cached = true);
}
