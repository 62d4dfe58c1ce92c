/*
 * Exposes a reference station as a set of async calls. Each call formats one fixed text command,
 * sends it through the shared SendHelper to either the main node or the RTK node, and reads one
 * named field from the reply. Getters pair a message constant with a value constant naming the
 * reply field. Many of them replace a missing reply with 0, false, an empty string or
 * DateTime.MinValue, so callers cannot tell absence from a real zero, while the nullable getters
 * pass null through. Setters report success as the negation of the result's Failed flag, and the
 * class keeps no state besides the two nodes and the base SendHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
  [ExcludeFromCodeCoverage]
  public class ReferenceStationNode(MowerNode mainNode, MowerNode rtkNode, SendHelper sendHelper)
    : NoCacheComponentBase(sendHelper), IReferenceStationNode
  {
    #region Message contants

    /// <summary>
    /// Command texts sent to the device. Entries containing {0} are string.Format templates filled
    /// with the method argument; for example, a stationId of 7 gives
    /// ReferenceStation.SetStationId(stationId:7).
    /// </summary>
    private const string DeviceSerialNumberMessage = "System.GetSerialNumber()";
    private const string GetFirmwareMessage = "System.GetSwPackageVersionString()";
    private const string SetSerialNumberMessage = "System.SetSerialNumber(serialNumber:{0})";
    private const string GetModelMessage = "System.GetModel()";
    private const string GetConfigMessage = "ConfigMan.GetAConfig(handle:0)";

    private const string GetRepeaterModeEnabledMessage = "Radio868Manager.GetRepeaterMode()";
    private const string SetRepeaterModeEnabledMessage = "Radio868Manager.SetRepeaterMode(repeaterMode:{0})";
    private const string GetRadioEnabledMessage = "Radio868Manager.GetEnabled()";
    private const string SetRadioEnabledMessage = "Radio868Manager.SetEnabled(enabled:{0})";

    private const string GetReferenceStationEntriesMessage = "RemoteReferenceStationSerialNumber.GetNumberOfSerialNumberEntries()";
    private const string GetReferenceStationSerialNumberMessage = "RemoteReferenceStationSerialNumber.GetSerialNumber(index:{0})";
    private const string GetPackageSuccessPercentageMessage = "ReferenceStation.GetSignalPsr()";

    private const string SetStationIdMessage = "ReferenceStation.SetStationId(stationId:{0})";
    private const string GetStationIdMessage = "ReferenceStation.GetStationId()";

    private const string StartScanningMessage = "ReferenceStation.Scan(scanTime:{0})";
    private const string StopScanningMessage = "ReferenceStation.StopScan()";

    private const string RestartMessage = "SystemPower.PowerCycle(cycleTime:0)";

    private const string GetBoardTypeMessage = "HwInfo.GetBoardType()";
    private const string GetProductionTimeMessage = "HwInfo.GetProductionTime()";
    private const string GetStatusLedOnMessage = "StatusLedHandling.GetIntensity()";
    /// <summary>
    /// The status LED is switched by writing intensity 100 or 0, and GetStatusLedOn reads that same
    /// intensity field back as a boolean.
    /// </summary>
    private const string SetStatusLedOnMessage = "StatusLedHandling.SetIntensity(intensity:100)";
    private const string SetStatusLedOffMessage = "StatusLedHandling.SetIntensity(intensity:0)";
    private const string SetLedColorWhiteMessage = "RGBLED.SetColor(LEDIndex:0, rgb888Color:16777215)";

    private const string SetPreambleIdMessage = "Radio868Manager.SetPreambleId(preambleId:{0})";
    private const string GetPreambleIdMessage = "Radio868Manager.GetPreambleId()";
    private const string GetMaxHopsMessage = "Radio868Manager.GetMaxHops()";
    private const string SetAutoPreambleMessage = "ReferenceStationPreambleChanger.SetEnabled(enabled:{0})";
    private const string GetAutoPreambleMessage = "ReferenceStationPreambleChanger.GetEnabled()";

    private const string GetGnssSwVersionMessage = "SwInfo.GetSwVersionStringAppl()";
    private const string GetGnssStatusMessage = "Gnss.GetStatus()";
    private const string GetSignalStrengthMessage = "Gnss.GetGpsHdop()";
    private const string GnssSatInfoGetSatelliteInfoMessage = "GnssSatInfo.GetSatelliteInfo(satelliteIndex: {0})";
    private const string GnssSatInfoGetNumberOfSatellites = "GnssSatInfo.GetNumberOfSatellites()";

    private const string StoreSettingsMessage = "Settings.StoreSettings()";

    private const string IsFrequencyCalibrationValueOkay = "Radio868.IsFreqCalibrationValueOk()";

    #endregion

    #region Value contants

    /// <summary>
    /// Names of fields looked up in a reply. Several commands share one field name; for example,
    /// GetSerialNumberValue serves both the device serial number and the remote station serial
    /// list, and GetEnabledValue serves both the radio and the automatic preamble changer.
    /// </summary>
    private const string GetSignalStatusValue = "gpsHdop";
    private const string GetBoardTypeValue = "boardType";
    private const string GetFirmwareValue = "swPackageVersion";
    private const string GetFirmwareGnssValue = "swVersionString";
    private const string GetProductionTimeValue = "productionTime";
    private const string GetSerialNumberValue = "serialNumber";
    /// <summary>
    /// GetModel carries both the type and the variant. GetDeviceType and GetDeviceVariant each send
    /// that command separately and read a different field.
    /// </summary>
    private const string GetModelTypeValue = "deviceType";
    private const string GetModelVariantValue = "deviceVariant";
    private const string GetPreambleIdValue = "preambleId";
    private const string GetNumberOfEntriesValue = "numberOfEntries";
    private const string GetRepeaterModeValue = "repeaterMode";
    private const string GetStationIdValue = "stationId";
    private const string GetEnabledValue = "enabled";
    private const string GetSignalPsrValue = "signalPsr";
    private const string GetStatusLedOnValue = "intensity";
    private const string GetStatusValue = "status";
    private const string GnssSatelliteInfoGnssIdValue = "gnssId";
    private const string GnssSatelliteInfoSatelliteIdValue = "satelliteId";
    private const string GnssSatelliteInfoAzimuthValue = "azimuth";
    private const string GnssSatelliteInfoElevationValue = "elevation";
    private const string GnssSatelliteInfoSignalQualityIndicatorValue = "signalQualityIndicator";
    private const string GetTypeValue = "type";
    private const string GetNumberOfSatellitesValue = "numberOfSatellites";
    private const string GetMaxHopsValue = "maxHops";
    private const string IsFreqCalibrationValueOkValue = "isFreqCalibrationValueOk";
    #endregion

    /// <summary>
    /// The main node takes the system, settings, scanning, station identity and LED commands. The
    /// RTK node takes GNSS, radio enable, preamble id, frequency calibration, and its own board
    /// type and settings. Using the wrong handle sends the command to the other node.
    /// </summary>
    private readonly MowerNode _mainNode = mainNode;
    private readonly MowerNode _rtkNode = rtkNode;

    /// <summary>
    /// GetDeviceBoardMain and GetDeviceBoardRtk send the same board-type request and differ only in
    /// the node queried; a null version is passed through.
    /// </summary>
    public async Task<Version?> GetDeviceBoardMain()
      => await SendHelper.GetVersion(GetBoardTypeMessage, GetBoardTypeValue, _mainNode, true);

    public async Task<Version?> GetDeviceBoardRtk()
      => await SendHelper.GetVersion(GetBoardTypeMessage, GetBoardTypeValue, _rtkNode, true);

    public async Task<string> GetCurrentSoftware()
      => await SendHelper.GetString(GetFirmwareMessage, GetFirmwareValue, _mainNode) ?? string.Empty;

    /// <summary>
    /// A missing production time comes back as DateTime.MinValue rather than null.
    /// </summary>
    public async Task<DateTime> GetProductionTime()
      => await SendHelper.GetNullableDateTime(GetProductionTimeMessage, GetProductionTimeValue, _mainNode) ?? DateTime.MinValue;

    public async Task<uint> GetSerialNumber()
      => await SendHelper.GetNullableUInt32(DeviceSerialNumberMessage, GetSerialNumberValue, _mainNode) ?? 0;

    public async Task<uint> GetDeviceType()
      => await SendHelper.GetNullableUInt32(GetModelMessage, GetModelTypeValue, _mainNode) ?? 0;

    public async Task<uint> GetDeviceVariant()
      => await SendHelper.GetNullableUInt32(GetModelMessage, GetModelVariantValue, _mainNode) ?? 0;

    /// <summary>
    /// The preamble id is read and written on the RTK node, whereas the automatic preamble changer
    /// below is switched and read on the main node.
    /// </summary>
    public async Task<byte?> GetPreambleId()
      => await SendHelper.GetNullableUInt8(GetPreambleIdMessage, GetPreambleIdValue, _rtkNode);

    public async Task<bool> SetPreambleId(byte preambleId)
      => !(await SendHelper.ExecFunction(string.Format(SetPreambleIdMessage, preambleId), _rtkNode)).Failed;

    /// <summary>
    /// The flag is written into the command as 1; SetAutoPreambleDisabled sends 0. The repeater
    /// mode and radio setters use the same 1/0 form.
    /// </summary>
    public async Task<bool> SetAutoPreambleEnabled()
      => !(await SendHelper.ExecFunction(string.Format(SetAutoPreambleMessage, 1), _mainNode)).Failed;

    public async Task<bool> SetAutoPreambleDisabled()
      => !(await SendHelper.ExecFunction(string.Format(SetAutoPreambleMessage, 0), _mainNode)).Failed;

    public async Task<bool> GetAutoPreamble()
      => await SendHelper.GetNullableBoolean(GetAutoPreambleMessage, GetEnabledValue, _mainNode) ?? false;

    public async Task<uint> GetNumberOfSerialNumberEntries()
      => await SendHelper.GetNullableUInt32(GetReferenceStationEntriesMessage, GetNumberOfEntriesValue, _mainNode) ?? 0;

    /// <summary>
    /// The index is formatted into the command, so index 2 gives GetSerialNumber(index:2). A null
    /// result is passed through, unlike GetNumberOfSerialNumberEntries, which turns a missing count
    /// into 0.
    /// </summary>
    public async Task<uint?> GetSerialNumberOfRefStn(int index)
      => await SendHelper.GetNullableUInt32(string.Format(GetReferenceStationSerialNumberMessage, index), GetSerialNumberValue, _mainNode);

    public async Task<bool> SetRepeaterModeEnabled()
      => !(await SendHelper.ExecFunction(string.Format(SetRepeaterModeEnabledMessage, 1), _mainNode)).Failed;

    public async Task<bool> SetRepeaterModeDisabled()
      => !(await SendHelper.ExecFunction(string.Format(SetRepeaterModeEnabledMessage, 0), _mainNode)).Failed;

    public async Task<bool> GetRepeaterModeEnabled()
      => await SendHelper.GetNullableBoolean(GetRepeaterModeEnabledMessage, GetRepeaterModeValue, _mainNode) ?? false;

    public async Task<uint?> GetMaxHops()
      => await SendHelper.GetNullableUInt32(GetMaxHopsMessage, GetMaxHopsValue, _mainNode);

    /// <summary>
    /// scanTime is written into the command unchanged, so 30 gives
    /// ReferenceStation.Scan(scanTime:30). StopScanForRefStn sends its command with no argument.
    /// </summary>
    public async Task<bool> ScanForRefStn(int scanTime)
      => !(await SendHelper.ExecFunction(string.Format(StartScanningMessage, scanTime), _mainNode)).Failed;

    public async Task<bool> StopScanForRefStn()
      => !(await SendHelper.ExecFunction(StopScanningMessage, _mainNode)).Failed;

    public async Task<bool> SetStationId(uint stationId)
      => !(await SendHelper.ExecFunction(string.Format(SetStationIdMessage, stationId), _mainNode)).Failed;

    public async Task<uint?> GetStationId()
      => await SendHelper.GetNullableUInt32(GetStationIdMessage, GetStationIdValue, _mainNode);

    /// <summary>
    /// signalPsr is read as an unsigned integer; a missing value becomes 0, the same as a real zero
    /// percentage.
    /// </summary>
    public async Task<uint> GetPackageSuccessPercent()
      => await SendHelper.GetNullableUInt32(GetPackageSuccessPercentageMessage, GetSignalPsrValue, _mainNode) ?? 0;

    public async Task<bool> GetStatusLedOn()
      => await SendHelper.GetNullableBoolean(GetStatusLedOnMessage, GetStatusLedOnValue, _mainNode) ?? false;

    public async Task<bool> SetStatusLedOn()
      => !(await SendHelper.ExecFunction(SetStatusLedOnMessage, _mainNode)).Failed;

    public async Task<bool> SetStatusLedOff()
      => !(await SendHelper.ExecFunction(SetStatusLedOffMessage, _mainNode)).Failed;

    public async Task<bool> SetLedColorWhite()
      => !(await SendHelper.ExecFunction(SetLedColorWhiteMessage, _mainNode)).Failed;

    /// <summary>
    /// The power cycle command goes to the main node, and the returned bool reflects only the
    /// Failed flag of this command's result.
    /// </summary>
    public async Task<bool> RestartReferenceStation()
      => !(await SendHelper.ExecFunction(RestartMessage, _mainNode)).Failed;

    public async Task<bool> EnableRadio()
      => !(await SendHelper.ExecFunction(string.Format(SetRadioEnabledMessage, 1), _rtkNode)).Failed;

    public async Task<bool> GetRadioEnabled()
      => await SendHelper.GetNullableBoolean(GetRadioEnabledMessage, GetEnabledValue, _rtkNode) ?? false;

    /// <summary>
    /// StoreMainSettings and StoreRtkSettings send the identical command and differ only in the
    /// target node, so each node's settings are stored by its own call.
    /// </summary>
    public async Task<bool> StoreMainSettings()
      => !(await SendHelper.ExecFunction(StoreSettingsMessage, _mainNode)).Failed;

    public async Task <bool> StoreRtkSettings()
      => !(await SendHelper.ExecFunction(StoreSettingsMessage, _rtkNode)).Failed;

    public async Task<bool> SetSerialNumber(uint serialNumber)
      => !(await SendHelper.ExecFunction(string.Format(SetSerialNumberMessage, serialNumber), _mainNode)).Failed;
    /// <summary>
    /// gpsHdop is read as a signed integer from the RTK node; a missing value yields 0.
    /// </summary>
    public async Task<int> GetSignalStatus()
      => await SendHelper.GetNullableInt32(GetSignalStrengthMessage, GetSignalStatusValue, _rtkNode) ?? 0;

    public async Task<string> GetGnssFirmwareVersion()
      => await SendHelper.GetString(GetGnssSwVersionMessage, GetFirmwareGnssValue, _rtkNode) ?? string.Empty;

    public async Task<Enumerations.GnssStatus> GetGnssStatus()
    {
      // A null reading maps to Error. Any present integer is cast straight to GnssStatus, so a
      // number with no matching member still becomes that number as an enum value.
      int? gnssStatus = await SendHelper.GetNullableInt32(GetGnssStatusMessage, GetStatusValue, _rtkNode);
      return gnssStatus.HasValue ? (Enumerations.GnssStatus)gnssStatus : Enumerations.GnssStatus.Error;
    }

    public async Task<SatelliteInfo?> GetGnssSatInfoSatelliteInfo(int satelliteIndex)
    {
      // GetAll returns every field of the reply keyed by name. All five satellite fields must be
      // present and both enum fields must parse, otherwise the method returns null.
      var satInfo = await SendHelper.GetAll(string.Format(GnssSatInfoGetSatelliteInfoMessage, satelliteIndex),
        _rtkNode);

      // Enum.TryParse accepts member names or numeric text; for example, a gnssId of "2" parses to
      // (GnssType)2 even if no member has that value, so only non-numeric, unknown names fail.
      if (!satInfo.TryGetValue(GnssSatelliteInfoGnssIdValue, out var gnssId) ||
          !satInfo.TryGetValue(GnssSatelliteInfoSatelliteIdValue, out var satelliteId) ||
          !satInfo.TryGetValue(GnssSatelliteInfoAzimuthValue, out var azimuth) ||
          !satInfo.TryGetValue(GnssSatelliteInfoElevationValue, out var elevation) ||
          !satInfo.TryGetValue(GnssSatelliteInfoSignalQualityIndicatorValue, out var signalQualityIndicator) ||
          !Enum.TryParse<Enumerations.GnssType>(gnssId.Value, out var gnssType) ||
          !Enum.TryParse<Enumerations.GnssSignalQualityIndicator>(signalQualityIndicator.Value, out var qualityIndicator))
      {
        return null;
      }

      // Convert.ToInt32 is not guarded here, so a satelliteId, azimuth or elevation that is not
      // integer text raises an exception instead of yielding null.
      var gnssSatInfo= new SatelliteInfo
      {
        GnssId = gnssType,
        SatelliteIdentifier = Convert.ToInt32(satelliteId.Value),
        Azimuth = Convert.ToInt32(azimuth.Value),
        Elevation = Convert.ToInt32(elevation.Value),
        SignalQualityIndicator = qualityIndicator
      };

      return gnssSatInfo;
    }

    public async Task<bool> GetConfigAvailable()
      => await SendHelper.GetNullableBoolean(GetConfigMessage, GetTypeValue, _mainNode) ?? false;

    /// <summary>
    /// The count stays nullable, so a missing reply gives null rather than 0.
    /// </summary>
    public async Task<Int32?> GetGnssSatInfoNumberOfSatellites()
      => await SendHelper.GetNullableInt32(GnssSatInfoGetNumberOfSatellites, GetNumberOfSatellitesValue, _rtkNode);

    /// <summary>
    /// Keeps null so callers can tell an unknown calibration result from false.
    /// </summary>
    public async Task<bool?> IsFrequencyCalibrationValueOk()
      => await SendHelper.GetNullableBoolean(IsFrequencyCalibrationValueOkay, IsFreqCalibrationValueOkValue, _rtkNode);
  }
}
