using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Cpms;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Robotics.Models.Snapshot;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Contains Device Information specifically related to serial and revision number
/// </summary>
public interface IDeviceInfo
{
    /// <summary>
    ///     Determine the device configuration
    /// </summary>
    public Task<Configuration> GetConfiguration(
        bool hasComboard = true,
        bool hasHmi = true,
        bool hasUltrasonic = true);

    /// <summary>
    ///     Gets the device identification records indexed by the device index from mower
    /// </summary>
    /// <returns>The device identification</returns>
    [Obsolete("This method is deprecated, functionality exists in implementations of IDeviceQuery instead")]
    public Dictionary<string, string> GetDeviceIdentification(Configuration config);

    /// <summary>
    ///     Gets a snapshot of the mower.
    /// </summary>
    /// <returns>A snapshot of the mower</returns>
    public Task<SnapshotModel> GetSnapshot(
        bool deviceInfo,
        bool systemSettings,
        bool timer,
        bool driveSettings,
        bool operatingData);


    /// <summary>
    /// Resolves part data for a single node; IMower.GetPartDataForNodeAsync is marked obsolete in
    /// favour of this member on MowerInfo.
    /// </summary>
    public Task<Part> GetPartDataForNodeAsync(IMowerNode deviceNode);
}
