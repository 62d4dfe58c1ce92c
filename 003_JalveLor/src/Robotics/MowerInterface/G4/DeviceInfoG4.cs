using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using JalveLor.Cpms;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Shared reading of a linked device's identity: the board configuration provider, the id
    /// messages and the part data of one node.
    /// </summary>
    public abstract class DeviceInfoG4 : IDeviceInfo
    {
        protected const string ProductHidMessage = "System.GetLandelioId()";
        protected const string BatteryHid = "Battery.GetLandelioId()";
        protected const string BMSHid = "HwInfo.GetLandelioId()";
        protected const string LandelioIdValue = "landelioId";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        protected DeviceInfoG4(SendHelper sendHelper)
        {
            SendHelper = sendHelper;
        }

        protected SendHelper SendHelper { get; }

        public abstract Task<Configuration> GetConfiguration(bool hasComboard = true, bool hasHmi = true, bool hasUltrasonic = true);

        [Obsolete("This method is deprecated, functionality exists in implementations of IDeviceQuery instead")]
        public virtual Dictionary<string, string> GetDeviceIdentification(Configuration config)
        {
            return new Dictionary<string, string> { { "serialnumber", config.SerialNumber } };
        }

        /// <summary>
        /// Devices without snapshot support give null.
        /// </summary>
        public virtual Task<SnapshotModel> GetSnapshot(bool deviceInfo, bool systemSettings, bool timer, bool driveSettings, bool operatingData)
        {
            return Task.FromResult<SnapshotModel>(null);
        }

        /// <summary>
        /// The node's board is read through the configuration provider; a node without a valid
        /// HID gives no part.
        /// </summary>
        public virtual async Task<Part> GetPartDataForNodeAsync(IMowerNode deviceNode)
        {
            var board = new NodeBoard();
            await GetConfigProvider().PopulateBaseConfigForBoard(deviceNode, board);
            if (!HID.TryParse(board.LandelioId, out var hid))
            {
                _logger.Warn($"No valid HID for node {deviceNode?.Name}: '{board.LandelioId}'");
                return null;
            }

            return new Part { HID = hid, Serialnumber = board.SerialNumber, Revision = board.Revision };
        }

        /// <summary>
        /// Boards are read in one native-attributes query where the device supports it, otherwise
        /// one command at a time.
        /// </summary>
        private protected IConfigProvider GetConfigProvider()
        {
            if (SendHelper.NativeAttributesHandler != null)
            {
                var provider = new NativeAttributesConfigProvider(SendHelper, SendHelper.NativeAttributesHandler);
                if (provider.IsSupported())
                {
                    return provider;
                }
            }

            return new DefaultConfigProvider(SendHelper);
        }

        protected static string GetValueOrNull(IDictionary<string, ResponseValue> response, string key, bool useDescriptiveValue = true)
            => response.GetValueOrNull(key, useDescriptiveValue);

        protected static DateTime GetDateFromUnixOrDefault(IDictionary<string, ResponseValue> response, string key)
            => response.GetDateFromUnixOrDefault(key);

        private sealed class NodeBoard : BaseBoardInfo
        {
            internal override string CloudName => "node";
        }
    }
}
