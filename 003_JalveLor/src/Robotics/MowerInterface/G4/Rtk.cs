/*
 * Gives access to the mower's RTK positioning functions through text commands sent via the shared
 * SendHelper. GNSS status and satellite data come from the RTK node, while reference station
 * scanning, serial number lookups and EPOS settings go to the main node. The serial number lookups
 * first ask SendHelper whether the newer RemoteReferenceStationSerialNumber command with its
 * expected field can run, and fall back to the legacy ReferenceStationSerialNumber command
 * otherwise. The satellite list is built by asking for the count and then requesting each index in
 * turn. Readiness comes from a mower state delegate supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
  [ExcludeFromCodeCoverage]
  public class Rtk : NoCacheComponentBase, IRtk, IComponentReady
  {
    #region Message contants

    /// <summary>
    /// Legacy command names, used when the main node cannot run the
    /// RemoteReferenceStationSerialNumber variants; see the fallback in the two serial number
    /// methods.
    /// </summary>
    private const string GetReferenceStationEntriesLegacyMessage = "ReferenceStationSerialNumber.GetNumberOfSerialNumberEntries()";

    private const string GetReferenceStationEntriesMessage = "RemoteReferenceStationSerialNumber.GetNumberOfSerialNumberEntries()";
    private const string StartScanningMessage = "ReferenceStation.Scan(scanTime:{0})";
    private const string StopScanningMessage = "ReferenceStation.StopScan()";
    /// <summary>
    /// Epos and EposService are separate command families with their own getters and setters below;
    /// every one of them targets the main node.
    /// </summary>
    private const string EposGetAvailable = "Epos.GetAvailable()";
    private const string EposGetEnabled = "Epos.GetEnabled()";
    private const string EposSetEnabled = "Epos.SetEnabled(enabled: {0})";

    private const string EposServiceGetEnabled = "EposService.GetEnabled()";
    private const string EposServiceSetEnabled = "EposService.SetEnabled(enabled: {0})";
    private const string EposServiceGetAvailable2 = "EposService.GetAvailable2()";
    private const string EposServiceSetOriginToCurrentPositionMessage= "EposService.SetOriginToCurrentPosition()";
    private const string EposServiceGetStateMessage = "EposService.GetState()";
    private const string EposServiceGetConnectionStatusMessage = "EposService.GetConnectionStatus()";
    private const string EposServiceGetIsOriginSettableMessage = "EposService.GetIsOriginSettable()";
    private const string EposServiceGetHasOriginMessage = "EposService.GetHasOrigin()";
    private const string EposServiceHasOriginValue = "hasOrigin";
    private const string EposServiceStateValue = "state";
    private const string EposServiceConnectionStatusValue = "connectionStatus";
    private const string EposServiceIsOriginSettableValue = "isOriginSettable";
    private const string EposServiceAvailableValue = "available";
    private const string EposServiceEnabledValue = "enabled";

    private const string GetReferenceStationSerialNumberLegacyMessage = "ReferenceStationSerialNumber.GetSerialNumber(index:{0})";
    private const string GetReferenceStationSerialNumberMessage = "RemoteReferenceStationSerialNumber.GetSerialNumber(index:{0})";

    private const string GetGnssStatusMessage = "Gnss.GetStatus()";

    private const string StatusValue = "status";
    private const string ReferenceStationEntriesValue = "numberOfEntries";
    private const string SerialNumberValue = "serialNumber";
    private const string EposAvailable = "available";
    private const string EposEnabled = "enabled";

    private const string GnssSatInfoGetNumberOfSatellitesMessage = "GnssSatInfo.GetNumberOfSatellites()";
    private const string GnssSatInfoGetSatelliteInfoMessage = "GnssSatInfo.GetSatelliteInfo(satelliteIndex: {0})";
    private const string GnssSatInfoNumberOfSatellites = "numberOfSatellites";
    private const string GnssSatelliteInfoGnssIdValue = "gnssId";
    private const string GnssSatelliteInfoSatelliteIdValue = "satelliteId";
    private const string GnssSatelliteInfoAzimuthValue = "azimuth";
    private const string GnssSatelliteInfoElevationValue = "elevation";
    private const string GnssSatelliteInfoSignalQualityIndicatorValue = "signalQualityIndicator";

    #endregion
    private readonly MowerNode _rtkNode;
    private readonly MowerNode _mainNode;
    /// <summary>
    /// Invoked on each GetReadyState call, so the lock state is read fresh rather than stored.
    /// </summary>
    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public Rtk(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode rtkNode, MowerNode mainNode) : base(sendHelper)
    {
      _mowerStateFunc = mowerStateFunc;
      _rtkNode = rtkNode;
      _mainNode = mainNode;
      // ComponentInfo is built once here and bound to the main node, not the RTK node.
      ComponentInfo = new RtkComponent(mainNode, sendHelper, false, TimeSpan.Zero);
    }

    public IComponentInfo ComponentInfo { get; }

    public async Task<GnssStatus> GetGnssStatus()
    {
      var value = await SendHelper.GetNullableUInt8(GetGnssStatusMessage, StatusValue, _rtkNode);

      // A reading of 3 becomes the text "3", which Enum.TryParse accepts as (GnssStatus)3 even
      // without a matching member. A null reading gives a null string, the parse fails, and Error
      // is returned.
      return Enum.TryParse<GnssStatus>(value?.ToString(),out var status) ? status : GnssStatus.Error;
    }

    public async Task<bool> ScanForRefStn(int scanTime)
      => !(await SendHelper.ExecFunction(string.Format(StartScanningMessage, scanTime), _mainNode)).Failed;

    public async Task<bool> StopScanForRefStn()
      => !(await SendHelper.ExecFunction(StopScanningMessage, _mainNode)).Failed;
    public async Task<uint?> GetSerialNumberOfRefStn(int index)
    {
      uint? serialNumber;

      // The availability check uses the command template and the serialNumber field it must
      // return; the index is formatted in only for the actual request.
      if (SendHelper.CanExecuteCommand(GetReferenceStationSerialNumberMessage, _mainNode, new List<string> { SerialNumberValue }))
      {
        serialNumber = await SendHelper.GetNullableUInt32(string.Format(GetReferenceStationSerialNumberMessage, index), SerialNumberValue, _mainNode);
      }
      else
      {
        serialNumber = await SendHelper.GetNullableUInt32(string.Format(GetReferenceStationSerialNumberLegacyMessage, index), SerialNumberValue, _mainNode);
      }

      return serialNumber;
    }

    public async Task<uint> GetNumberOfSerialNumberEntries()
    {
      uint? numberOfEntries;

      // Makes the same new-or-legacy choice as GetSerialNumberOfRefStn; whichever command is used,
      // a missing count becomes 0.
      if (SendHelper.CanExecuteCommand(GetReferenceStationEntriesMessage, _mainNode, new List<string> { ReferenceStationEntriesValue }))
      {
        numberOfEntries = await SendHelper.GetNullableUInt32(GetReferenceStationEntriesMessage, ReferenceStationEntriesValue, _mainNode);
      }
      else
      {
        numberOfEntries = await SendHelper.GetNullableUInt32(GetReferenceStationEntriesLegacyMessage, ReferenceStationEntriesValue, _mainNode);
      }

      return numberOfEntries ?? 0;
    }

    public async Task<bool> GetEposConnected()
    => await SendHelper.GetNullableBoolean(EposGetAvailable, EposAvailable, _mainNode) ?? false;

    public async Task<bool> GetEposEnabled()
    => await SendHelper.GetNullableBoolean(EposGetEnabled, EposEnabled, _mainNode) ?? false;

    /// <summary>
    /// string.Format writes the bool into the command text as True or False.
    /// </summary>
    public async Task<bool> SetEposEnabled(bool enabled)
      => !(await SendHelper.ExecFunction(string.Format(EposSetEnabled, enabled), _mainNode)).Failed;

    public async Task<ReadyState> GetReadyState()
    {
      var mowerState = await _mowerStateFunc.Invoke();
      // ReadyState is combined as flags: an unlocked mower gives Available, and a locked one gives
      // Available | Locked.
      var state = ReadyState.Available;

      if (mowerState.Locked)
      {
        state |= ReadyState.Locked;
      }

      return state;
    }

    public async Task<List<SatelliteInfo>?> GetSatelliteInfoList()
    {
      var nrOfSatellites = await GetNumberOfSatellites();
      // A missing count returns null, which callers can tell apart from a count of 0; a count of 0
      // yields an empty list.
      if (nrOfSatellites == null)
      {
        return null;
      }

      var satelliteInfoList = new List<SatelliteInfo>();
      // Requests are sent one at a time for indexes 0 to count minus one, so a count of 3 queries
      // indexes 0, 1 and 2. Entries that fail to parse are left out, so the list may hold fewer
      // items than the count.
      for (var i = 0; i < nrOfSatellites; i++)
      {
        var satelliteInfo = await GetSatelliteInfo(i);

        if (satelliteInfo != null)
        {
          satelliteInfoList.Add(satelliteInfo);
        }
      }

      return satelliteInfoList;
    }

    public async Task<byte?> GetNumberOfSatellites()
      => await SendHelper.GetNullableUInt8(GnssSatInfoGetNumberOfSatellitesMessage, GnssSatInfoNumberOfSatellites, _rtkNode);

    public async Task<SatelliteInfo?> GetSatelliteInfo(int satelliteIndex)
    {
      // All five fields must be present and both gnssId and signalQualityIndicator must parse as
      // their enums, otherwise null is returned. This is the same check as
      // ReferenceStationNode.GetGnssSatInfoSatelliteInfo.
      var satInfo = await SendHelper.GetAll(string.Format(GnssSatInfoGetSatelliteInfoMessage, satelliteIndex),
          _rtkNode);

      if (!satInfo.TryGetValue(GnssSatelliteInfoGnssIdValue, out var gnssId) ||
          !satInfo.TryGetValue(GnssSatelliteInfoSatelliteIdValue, out var satelliteId) ||
          !satInfo.TryGetValue(GnssSatelliteInfoAzimuthValue, out var azimuth) ||
          !satInfo.TryGetValue(GnssSatelliteInfoElevationValue, out var elevation) ||
          !satInfo.TryGetValue(GnssSatelliteInfoSignalQualityIndicatorValue, out var signalQualityIndicator) ||
          !Enum.TryParse<GnssType>(gnssId.Value, out var gnssType) ||
          !Enum.TryParse<GnssSignalQualityIndicator>(signalQualityIndicator.Value, out var qualityIndicator))
      {
        return null;
      }

      // Convert.ToInt32 is not guarded, so a numeric field that is not integer text raises an
      // exception rather than producing null.
      return new SatelliteInfo
      {
        GnssId = gnssType,
        SatelliteIdentifier = Convert.ToInt32(satelliteId.Value),
        Azimuth = Convert.ToInt32(azimuth.Value),
        Elevation = Convert.ToInt32(elevation.Value),
        SignalQualityIndicator = qualityIndicator
      };
    }

    /// <summary>
    /// Reads the enabled field through the EposEnabled constant, which holds the same name as
    /// EposServiceEnabledValue.
    /// </summary>
    public async Task<bool> GetEposServiceEnabled()
      => await SendHelper.GetNullableBoolean(EposServiceGetEnabled, EposEnabled, _mainNode) ?? false;

    /// <summary>
    /// As with SetEposEnabled, the bool is written into the command as True or False.
    /// </summary>
    public async Task<bool> SetEposServiceEnabled(bool enabled)
      => !(await SendHelper.ExecFunction(string.Format(EposServiceSetEnabled, enabled), _mainNode)).Failed;

    public async Task<bool> GetEposServiceAvailable()
      => await SendHelper.GetNullableBoolean(EposServiceGetAvailable2, EposServiceAvailableValue, _mainNode) ?? false;

    public async Task<bool> SetEposServiceOriginToCurrentPosition()
      => !(await SendHelper.ExecFunction(EposServiceSetOriginToCurrentPositionMessage, _mainNode)).Failed;

    public async Task<EposServiceState?> GetEposServiceState()
    {
      var value = await  SendHelper.GetNullableUInt8(EposServiceGetStateMessage, EposServiceStateValue, _mainNode);

      // Unlike GetGnssStatus, a missing reading returns null instead of a fallback member; a
      // present byte always parses as numeric text.
      return Enum.TryParse<EposServiceState>(value?.ToString(), out var state) ? state : null;
    }

    public async Task<EposServiceConnectionStatus?> GetEposServiceConnectionStatus()
    {
      var value = await SendHelper.GetNullableUInt8(EposServiceGetConnectionStatusMessage, EposServiceConnectionStatusValue, _mainNode);

      return Enum.TryParse<EposServiceConnectionStatus>(value?.ToString(), out var state) ? state : null;
    }

    public async Task<bool> GetEposServiceIsOriginSettable()
      => await SendHelper.GetNullableBoolean(EposServiceGetIsOriginSettableMessage, EposServiceIsOriginSettableValue, _mainNode) ?? false;

    public async Task<bool> GetEposServiceHasOrigin()
      => await SendHelper.GetNullableBoolean(EposServiceGetHasOriginMessage, EposServiceHasOriginValue, _mainNode) ?? false;
  }
}
