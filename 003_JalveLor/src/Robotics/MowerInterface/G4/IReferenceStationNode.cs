using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Mirrors IChargingStationNode, with added RTK and preamble operations.
    /// </summary>
    public interface IReferenceStationNode
    {
        /// <summary>
        /// Retrieves the Version of the components on type main.
        /// </summary>
        Task<Version> GetDeviceBoardMain();

        /// <summary>
        /// Retrieves the Version of the components on the board type 'rtk'.
        /// </summary>
        Task<Version> GetDeviceBoardRtk();

        /// <summary>
        /// Command for get the current software/firmware of the module. 
        /// </summary>
        Task<string> GetCurrentSoftware();

        /// <summary>
        /// Reads the production time from the device.
        /// </summary>
        Task<DateTime> GetProductionTime();

        /// <summary>
        /// Reads the serial number of the device.
        /// </summary>
        Task<uint> GetSerialNumber();

        /// <summary>
        /// Reads the device type.
        /// </summary>
        Task<uint> GetDeviceType();

        /// <summary>
        /// Reads the device variant.
        /// </summary>
        Task<uint> GetDeviceVariant();

        /// <summary>
        /// Get Preamble id eg. if Refstn receives preamble from another Refstn
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<byte?> GetPreambleId();

        /// <summary>
        /// Set preamble to zero is the same as setAutoPreambleEnabled.
        /// </summary>
        /// <param name="preambleId"></param>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetPreambleId(byte preambleId);

        /// <summary>
        /// Enable the automatic detection of preamble
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetAutoPreambleEnabled();

        /// <summary>
        /// Disable the automatic detection of preamble
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetAutoPreambleDisabled();

        /// <summary>
        /// Checks if the automatic preamble mode has been turned on
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> GetAutoPreamble();

        /// <summary>
        /// Return the number of serial number entries in the programmed reference station list
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<uint> GetNumberOfSerialNumberEntries();

        /// <summary>
        /// Return a serial number from the programmed reference station list at index
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<uint?> GetSerialNumberOfRefStn(int index);

        /// <summary>
        /// Sets Reference station as repeater mode
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetRepeaterModeEnabled();

        /// <summary>
        /// Sets the station to not repeat another reference station
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetRepeaterModeDisabled();

        /// <summary>
        /// Checks if the repeater mode has been turned on
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> GetRepeaterModeEnabled();

        /// <summary>
        /// Sets scanning function to reference stations within radio range
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> ScanForRefStn(int scanTime);

        /// <summary>
        /// Stops scanning for reference stations
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> StopScanForRefStn();

        /// <summary>
        /// Sets the id of the reference station
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetStationId(uint stationId);

        /// <summary>
        /// Gets the id of the current reference station
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<uint?> GetStationId();

        /// <summary>
        /// Command to get GNSS package success rate
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<uint> GetPackageSuccessPercent();

        /// <summary>
        /// Command to get station led mode
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> GetStatusLedOn();

        /// <summary>
        /// Operation to turn on station led
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetStatusLedOn();

        /// <summary>
        /// Operation to turn off station led
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<bool> SetStatusLedOff();

        /// <summary>
        /// Operation to set led color to white
        /// </summary>
        Task<bool> SetLedColorWhite();

        /// <summary>
        /// Restarts the reference station, communication is stopped over the radio
        /// </summary>
        Task<bool> RestartReferenceStation();

        /// <summary>
        /// If the reference station has radio it is enabled
        /// </summary>
        Task<bool> EnableRadio();

        /// <summary>
        /// If the reference station has a radio is enabled
        /// </summary>
        Task<bool> GetRadioEnabled();

        /// <summary>
        /// Saves to EEPROM
        /// </summary>
        Task<bool> StoreMainSettings();

        /// <summary>
        /// Saves to EEPROM
        /// </summary>
        Task<bool> StoreRtkSettings();

        /// <summary>
        /// Set serial number. It is used in after sales mode.
        /// </summary>
        /// <param name="serialNumber"></param>
        Task<bool> SetSerialNumber(uint serialNumber);

        /// <summary>
        /// Not Available
        /// </summary>
        Task<int> GetSignalStatus();

        /// <summary>
        /// Returns the firmware version of the GNSS module
        /// </summary>
        /// <remarks>Uses sensorDrv.group with (groupIndex = 90) </remarks>
        Task<string> GetGnssFirmwareVersion();

        /// <summary>
        /// Operation to command the ZED-F9P component to use the module able to search from GPS, GLONASS, BEIDOU and GALILEO. Default is gps
        /// </summary>
        /// <returns></returns>
        Task<GnssStatus> GetGnssStatus();

        /// <summary>
        /// Satellite information requested directly from GNSS module. Note that counter used for satellite index is a zero-based counter, i.e. satellite count 0, 1, 2, 3 etc.
        /// </summary>
        Task<SatelliteInfo> GetGnssSatInfoSatelliteInfo(int satelliteIndex);

        /// <summary>
        /// Reports whether a configuration is available.
        /// </summary>
        Task<bool> GetConfigAvailable();

        /// <summary>
        /// Satellite information requested directly from GNSS module.
        /// </summary>
        Task<int?> GetGnssSatInfoNumberOfSatellites();

        /// <summary>
        /// Null means the hop limit could not be read.
        /// </summary>
        Task<uint?> GetMaxHops();

        /// <summary>
        /// Null means the calibration state could not be read.
        /// </summary>
        Task<bool?> IsFrequencyCalibrationValueOk();
    }
}
