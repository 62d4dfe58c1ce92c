using System.Collections.Generic;
using System.Threading.Tasks;

using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Uses the same reference station list operations as IReferenceStationNode.
    /// </summary>
    public interface IRtk : IComponentReady
    {
        /// <summary>
        /// Describes the RTK component.
        /// </summary>
        IComponentInfo ComponentInfo { get; }

        /// <summary>
        /// Operation to command the ZED-F9P component to use the module able to search from GPS, GLONASS, BEIDOU and GALILEO. Default is gps
        /// </summary>
        Task<GnssStatus> GetGnssStatus();

        /// <summary>
        /// Operation to start scan for a reference station Scan time must be between 120 and 3600 seconds.
        /// </summary>
        /// <param name="scanTime"></param>
        Task<bool> ScanForRefStn(int scanTime);

        /// <summary>
        /// Operation to stop scanning for a reference station
        /// </summary>
        Task<bool> StopScanForRefStn();

        /// <summary>
        /// Operation to get serial number of stored reference station. Index = 0...7, getSerialNumberOfRefStn 0 is last reference station when the mower was connected to.
        /// </summary>
        /// <param name="index"></param>
        Task<uint?> GetSerialNumberOfRefStn(int index);

        /// <summary>
        /// Operation to get number of reference stations stored in eprom
        /// </summary>
        Task<uint> GetNumberOfSerialNumberEntries();
        
        /// <summary>
        /// Returns whether the connection with the RTK reference station is established.
        /// </summary>
        /// <returns></returns>
        Task<bool> GetEposConnected();

        /// <summary>
        /// Checks if EPOS is enabled or disabled.
        /// </summary>
        Task<bool> GetEposEnabled();

        /// <summary>
        /// Enables or disables EPOS.
        /// </summary>
        Task<bool> SetEposEnabled(bool enabled);
        
        /// <summary>
        /// Satellite information requested directly from GNSS module.
        /// </summary>
        Task<List<SatelliteInfo>> GetSatelliteInfoList();

        /// <summary>
        /// Satellite information requested directly from GNSS module.
        /// </summary>
        Task<byte?> GetNumberOfSatellites();

        /// <summary>
        /// Satellite information requested directly from GNSS module. Note that counter used for satellite index is a zero-based counter, i.e. satellite count 0, 1, 2, 3 etc.
        /// </summary>
        Task<SatelliteInfo> GetSatelliteInfo(int satelliteIndex);

        /// <summary>
        /// Enables or disables the EPOS Service running in the RTK module.
        /// </summary>
        Task<bool> SetEposServiceEnabled(bool enabled);

        /// <summary>
        /// Reports whether the EPOS service is enabled.
        /// </summary>
        Task<bool> GetEposServiceEnabled();

        /// <summary>
        /// Reports whether the EPOS service is available.
        /// </summary>
        Task<bool> GetEposServiceAvailable();

        /// <summary>
        /// Sets the EPOS service origin to the current position; check
        /// GetEposServiceIsOriginSettable first.
        /// </summary>
        Task<bool> SetEposServiceOriginToCurrentPosition();

        /// <summary>
        /// Null means the state could not be read.
        /// </summary>
        Task<EposServiceState?> GetEposServiceState();

        /// <summary>
        /// Null means the connection status could not be read.
        /// </summary>
        Task<EposServiceConnectionStatus?> GetEposServiceConnectionStatus();

        /// <summary>
        /// This property is supported by TW command 'eposService'.
        /// </summary>
        Task<bool> GetEposServiceIsOriginSettable();

        /// <summary>
        /// A RTK station can have a position even if it is not established like on an RTK SoC, where it takes part of the GPS position.
        /// This property is supported by TW command 'eposService'.
        /// </summary>
        Task<bool> GetEposServiceHasOrigin();
    }
}
