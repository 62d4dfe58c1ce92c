using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.Timer;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Specifies how mower settings are accessed
/// </summary>
public interface IMowerSettings : IComponentReady
{
    /// <summary>
    /// Commands return true on success; getters return null when the value could not be read from
    /// the mower.
    /// </summary>
    public Task<bool> FactoryReset();

    public Task<bool> RemoveAllSeltedorConnectPairings();

    /// <summary>
    /// Takes the pin code as a ushort, the same type used by ISecurity.SetPinCode and
    /// EnterOperatorPinCode.
    /// </summary>
    public Task<bool> NewStartupSequence(ushort pinCode);

    public Task<bool?> GetEcoMode(bool cached = true);

    public Task<bool> SetEcoMode(bool enabled);

    /// <summary>
    /// Returns the corridor item object synchronously for the given index; its values are read
    /// through that item.
    /// </summary>
    public ICorridorItem GetCorridorItem(byte index, bool cached = true);

    public Task<DateTime?> GetDateTime(bool cached = true);

    public Task<bool> SetDateTime(DateTime time);

    /// <summary>
    /// Distances to the wire are signed, so negative values are valid inputs.
    /// </summary>
    public Task<bool> SetCorridorItem(byte loopWire, sbyte minDistanceToWire, sbyte maxDistanceToWire,
        WireInGuideState wireInGuideState, bool autoDistanceEnabled);

    public Task<List<CalendarTask>> GetCalendarTasks();

    public Task<bool> SetCalendarTasks(List<CalendarTask> calendarTasks);

    public Task<bool> InitiateTemporaryPairToChargingStation(uint serialNumber);

    /// <summary>
    /// Overloads differ only in whether a serial number and a timeout are supplied; timeoutMs is in
    /// milliseconds and the token can cancel the wait.
    /// </summary>
    public Task<bool> TryTemporaryPairToChargingStation(uint timeoutMs, CancellationToken cancellationToken);

    public Task<bool> TryTemporaryPairToChargingStation(uint serialNumber);

    public Task<bool> TryTemporaryPairToChargingStation(uint serialNumber, uint timeoutMs,
        CancellationToken cancellationToken);

    public Task<bool> TryPairToChargingStation(uint serialNumber);

    public Task<bool> CheckIfChargingStationIsConnected(uint serialNumber);

    public Task<bool> InitiateTemporaryPairToChargingStationAutoSync();

    /// <summary>
    /// Synchronous capability check; call it before the AutoSync pairing methods, which may not be
    /// supported.
    /// </summary>
    public bool IsChargingStationAutoSyncAvailable();

    public Task<bool> IsChargingStationConnectedAutoSync();

    public Task<bool> CheckIfChargingStationIsConnected();

    public Task<bool> ResetPeriodTime();

    /// <summary>
    /// Accepts a timeout in milliseconds and a cancellation token, unlike the other setters.
    /// </summary>
    public Task<bool> SetPeriodTime(ushort periodTime, uint timeoutMs, CancellationToken cancellationToken);

    public Task<ushort?> GetPeriodTime(bool cached = true);

    public Task<bool?> GetAdvancedSlopeControlEnabled();

    public Task<bool> SetAdvancedSlopeControl(bool enabled);

    public Task<LoopSensitivity> GetLoopSensitivity();

    public Task<bool> SetLoopSensitivity(LoopSensitivity loopSensitivity);

    /// <summary>
    ///     Gets a value indicating whether the mower can detect the perimeter/guide wire.
    ///     Can be used to determine whether or not the mower can enter GUIDE Mode. If it returns false, GUIDE Mode is
    ///     unavailable to the mower.
    /// </summary>
    /// <returns>True if the mower can detect the perimeter wire.</returns>
    public Task<bool?> GetLoopDetectionEnabled(bool cached = true);

    /// <summary>
    ///     Sets whether the mower can detect the perimeter guide wire or not.
    ///     If set to false, GUIDE Mode is unavailable to the mower. If set to true, GUIDE Mode will be available to the mower
    ///     and the Robotic Lawnmower will go looking for the guide wire.
    /// </summary>
    /// <param name="enabled">True to enable GUIDE Mode.</param>
    public Task<bool> SetLoopDetection(bool enabled);

    /// <summary>
    /// Existence checks return plain bool, while the matching Enabled getters return bool? where
    /// null means unread.
    /// </summary>
    public Task<bool> GetObstacleAvoidanceExists();

    public Task<bool?> GetSpeedRestrictionEnabled();

    public Task<bool> SetSpeedRestrictionEnabled(bool enabled);

    public Task<bool> GetSpeedRestrictionExists();

    public Task<bool?> GetObstacleAvoidanceEnabled();

    public Task<bool> SetObstacleAvoidanceEnabled(bool enabled);

    public Task<bool?> GetAutoPassageHandlingEnabled();

    public Task<bool> SetAutoPassageHandling(bool enabled);

    public Task<GardenShape> GetGardenShape();

    public Task<bool> SetGardenShape(GardenShape gardenShape);

    /// <summary>
    /// overrideTime is a signed int, unlike the unsigned time values used elsewhere in this
    /// interface.
    /// </summary>
    public Task<bool> SetOverrideMow(int overrideTime);

    public Task<bool?> GetDemoModeEnabled();

    public Task<bool> SetDemoMode(bool enabled);

    /// <summary>
    /// Synchronous existence check; query it before calling GetLonaEnabled or SetLonaEnabled.
    /// </summary>
    public bool GetLonaExists();

    public Task<bool?> GetLonaEnabled();

    public Task<bool> SetLonaEnabled(bool enabled);

    /// <summary>
    /// Availability is nullable, so null means unknown rather than unavailable.
    /// </summary>
    public Task<bool?> GetRegulateToZeroAvailable();

    public Task<bool?> GetRegulateToZeroEnabled();

    public Task<bool> SetRegulateToZeroEnabled(bool enabled);

    /// <summary>
    ///     Calibrates the time it takes for the Robotic Lawnmower to get out of the Charging Station
    /// </summary>
    public Task<bool> CalibrateGuide();

    /// <summary>
    ///     Set the wheel motor pattern
    /// </summary>
    public Task<bool> SetWheelMotorPattern(WheelMotorPattern wheelMotorPattern);

    /// <summary>
    ///     Transfers the settings of the mower in a snapshot to the mower.
    /// </summary>
    /// <param name="snapshot">The snapshot from which to take the settings.</param>
    /// <param name="pinCode">The pin code (if needed, &gt;0) for transfed included and activating the settings.</param>
    public Task<bool> TransferMowerSettings(SnapshotModel snapshot, ushort pinCode = 0,
        bool hasHeadlights = true, bool hasComboard = true, bool hasCuttingHeight = true);

    /// <summary>
    /// The feature config version can be read and set either as a string or as a System.Version.
    /// </summary>
    public Task<string> GetFeatureConfigVersionString(bool cached = true);

    public Task<Version> GetFeatureConfigVersion(bool cached = true);

    public Task<ushort?> GetFeatureConfigGroup(bool cached = true);

    public Task<ushort?> GetFeatureConfigType(bool cached = true);

    public Task<ushort?> GetFeatureConfigVariant(bool cached = true);

    public Task<bool> SetFeatureConfigVersionString(string configVersion);

    public Task<bool> SetFeatureConfigVersion(Version version);

    public Task<bool?> GetHeatSupervisionEnabled(bool cached = true);
    public Task<bool> SetHeatSupervision(bool enabled);
    /// <summary>
    /// Nominal PSU current is given as an unsigned integer.
    /// </summary>
    public Task<bool> SetPSUNominalCurrent(uint current);

    public Task<bool> GetBounceTurnExists();
    public Task<bool?> GetBounceTurnEnabled();
    public Task<bool> SetBounceTurnEnabled(bool enabled);

    public Task<bool> SetCurrentSiteId(uint currentSiteId);

    public Task<uint?> GetBatteryLevelGoingHome();

    public Task<bool> SetBatteryLevelGoingHome(uint level);

    /// <summary>
    /// Synchronous check for whether SetBatteryLevelGoingHome is supported.
    /// </summary>
    public bool SetBatteryLevelGoingHomeExists();

    /// <summary>
    /// utcOffsetInSeconds is signed, so zones west of UTC use negative values, e.g. -3600 for
    /// UTC-1.
    /// </summary>
    public Task<bool> SetTimeZone(string timeZoneInTzFormat, int utcOffsetInSeconds, bool automaticTimeSyncEnabled);

    public Task<bool> SetTimeZoneExists();

    public Task<string> GetTimeZone();

    public Task<bool?> GetAutomaticTimeSyncEnabled();
}
