using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Unlike the mower components, most getters here return non-nullable values.
    /// </summary>
    public interface IChargingStationNode
    {
        /// <summary>
        /// Retrieves the Version of the components on the board type 'main'.
        /// </summary>
        Task<Version> GetDeviceBoardMain();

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
        /// Retrieves current led mode at given led position.
        /// </summary>
        /// <param name="position"></param>
        Task<LedMode> GetLedMode(CsLedPosition position);

        /// <summary>
        /// Returns false when the device rejects the mode.
        /// </summary>
        Task<bool> SetLedMode(CsLedPosition position, LedMode mode);

        /// <summary>
        /// Enables or disables the status indicator test mode.
        /// </summary>
        Task<bool> SetCSStatusIndicatorTestMode(bool enabled);

        /// <summary>
        /// Switches the power output on or off.
        /// </summary>
        Task<bool> SetPowerOut(bool enabled);

        /// <summary>
        /// Restarts the device.
        /// </summary>
        Task RestartDevice();

        /// <summary>
        /// Persists the main settings; change them first, then store.
        /// </summary>
        Task<bool> StoreMainSettings();

        /// <summary>
        /// Set serial number. It is used in after sales mode.
        /// </summary>
        /// <param name="serialNumber"></param>
        Task<bool> SetSerialNumber(uint serialNumber);

        /// <summary>
        /// Null means the docked state could not be read.
        /// </summary>
        Task<bool?> IsMowerDocked();

        /// <summary>
        /// Synchronous check; call it before ResetToUserDefault.
        /// </summary>
        bool ResetToUserDefaultCanExecute();

        /// <summary>
        /// Returns whether the reset succeeded.
        /// </summary>
        Task<bool> ResetToUserDefault();
    }
}
