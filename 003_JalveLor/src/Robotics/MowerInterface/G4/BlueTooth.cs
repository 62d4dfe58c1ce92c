/*
 * Exposes the Bluetooth board's software versions by delegating to a BluetoothComponent, built for
 * the given node with caching off and a zero expiry.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The Bluetooth board, read through its board component.
    /// </summary>
    public class BlueTooth : NoCacheComponentBase, IBlueTooth
    {
        private readonly BluetoothComponent _componentInfo;

        public BlueTooth(MowerNode blueToothNode, SendHelper sendHelper) : base(sendHelper)
        {
            _componentInfo = new BluetoothComponent(blueToothNode, sendHelper, false, TimeSpan.Zero);
        }

        public Task<string> GetSoftwareVersion(bool cached = true) => _componentInfo.GetSoftwareVersion(cached);

        public Task<string> GetBootSoftwareVersion(bool cached = true) => _componentInfo.GetBootSoftwareType(cached);

        /// <summary>
        /// A board that returns no software version (null) is treated as absent, and any returned
        /// version string counts as present.
        /// </summary>
        public async Task<bool> CheckExists(bool cached = true) => await GetSoftwareVersion(cached) != null;
    }
}
