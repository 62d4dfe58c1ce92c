using System.Threading.Tasks;
using JalveLor.Cpms;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Contains properties for mower information.
/// </summary>
public interface IMowerInfo : IDeviceInfo
{
    /// <summary>
    /// Board identity such as device type, variant and group, read through IMainBoardComponent.
    /// </summary>
    public IMainBoardComponent MainBoardComponentInfo { get; }

    /// <summary>
    ///     Determines the bundle version from the mower.
    /// </summary>
    /// <param name="defaultValue">Returned value if nothing could be obtained from mower</param>
    /// <returns>Mower bundle version</returns>
    public Task<string> GetBundleVersion(string defaultValue = "", bool cached = true);

    /// <summary>
    ///     Gets the mowers state from MNO
    /// </summary>
    public Task<MowerState> GetMowerState();

    /// <summary>
    ///     Sets the serial number.
    /// </summary>
    /// <returns>The serial number.</returns>
    /// <param name="serialNumber">Serial number.</param>
    public Task<bool> SetSerialNumber(uint serialNumber);

    /// <summary>
    ///     Resets the serial number.
    /// </summary>
    /// <returns>true, if serial number was reset, false otherwise.</returns>
    public Task<bool> ResetSerialNumber();

    /// <summary>
    ///     Sets the account id.
    /// </summary>
    /// <returns>true if operation succeeded, false otherwise.</returns>
    /// <param name="landelioId">Account identifier (must be max 33 characters).</param>
    public Task<bool> SetLandelioId(string landelioId);

    /// <summary>
    ///     Sets the wheel motor type.
    /// </summary>
    /// <returns>true if operation succeeded, false otherwise.</returns>
    public Task<bool> SetWheelMotorType(int motorType);

    /// <summary>
    ///     Gets the serial number of mower, if any
    /// </summary>
    public Task<uint?> GetSerialNumber(bool cached = true);

    /// <summary>
    /// Returns the user-assigned mower name; it takes no cached flag, unlike GetSerialNumber and
    /// GetBundleVersion.
    /// </summary>
    public Task<string> GetUserMowerName();
}
