using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JalveLor.Robotics.MowerInterface.Events;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Scan results arrive as events.
    /// </summary>
    public interface IWifiBle: IEventComponent
    {
        /// <summary>
        /// Raised for each scan result.
        /// </summary>
        event EventHandler<WifiScanResultEventArgs> EventScanResult;

        /// <summary>
        /// The bool carries whether the connection succeeded.
        /// </summary>
        event EventHandler<bool> ConnectSuccess;

        /// <summary>
        /// WifiBle is enabled in the module configuration.
        /// </summary>
        Task<bool> GetEnabled();

        /// <summary>
        /// Whether to enable or disable Wifi-Ble.
        /// </summary>
        Task<bool> SetEnabled(bool enabled);

        /// <summary>
        /// Removes an access point by its SSID.
        /// </summary>
        Task<bool> RemoveAccessPoint(string ssid);

        /// <summary>
        /// Returns the stored access points.
        /// </summary>
        Task<List<string>> GetAccessPoints();

        /// <summary>
        /// Reports whether Wi-Fi and BLE are available.
        /// </summary>
        Task<bool> GetAvailable();

        /// <summary>
        /// Always call before 'ScanStart'.
        /// </summary>
        Task<bool> ScanStart();

        /// <summary>
        /// Returns the SSID of the connected access point.
        /// </summary>
        Task<string> GetConnectedAccessPoint();

        /// <summary>
        /// Reports failure with false instead of throwing.
        /// </summary>
        Task<bool> TryAddAccessPoint(string ssid, string password);

        /// <summary>
        /// In use after ScanStart.
        /// </summary>
        Task<bool> ScanStop();

        /// <summary>
        /// Used for viewing available access points / wifi networks. Call 'ScanStop' before use.
        /// </summary>
        Task<bool> SubscribeAllEvents();
    }
}
