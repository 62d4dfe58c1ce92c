/*
 * Shared base for device queries: subclasses supply the device info, the identifier keys and the
 * part and snapshot reads. The base reads the device configuration and converts it to cloud form,
 * and it picks identifier values out of a configuration. The conversion mode is chosen by the
 * subclass constructor and stays fixed for the instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Statistics;
using JalveLor.Cpms;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics
{
    public abstract class DeviceQueryBase : IDeviceQuery
    {
        protected static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Node type value that subclasses compare against to recognise a battery management node.
        /// </summary>
        protected const int BmsNodeType = 42;

        private readonly CloudConfigConversionMode _conversionMode;

        public abstract bool SupportsSnapshot { get; }

        protected abstract IDeviceInfo DeviceInfo { get; }

        protected abstract IReadOnlyList<string> DeviceIdentifiers { get; }

        public abstract Task<SnapshotModel> ReadSnapshotAsync(IReadOnlyDictionary<string, string> defaultIdentifiers, CancellationToken cancel);

        public abstract Task<IEnumerable<Part>> ReadPartsAsync(CancellationToken cancel);

        internal DeviceQueryBase(CloudConfigConversionMode conversionMode = CloudConfigConversionMode.Default)
        {
            _conversionMode = conversionMode;
        }

        /// <summary>
        /// Copies only the keys listed in DeviceIdentifiers that exist in the configuration; absent
        /// keys are left out rather than set to null, and a null configuration gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> GetIdentifiers(IReadOnlyDictionary<string, string> configuration)
        {
            var result = new Dictionary<string, string>();
            if (configuration == null)
            {
                return result;
            }

            foreach (string identifier in DeviceIdentifiers)
            {
                if (configuration.ContainsKey(identifier))
                {
                    result[identifier] = configuration[identifier];
                }
            }
            return result;
        }

        public async Task<Dictionary<string,string>> ReadConfigurationAsync(CancellationToken cancel)
        {
            // All three flags are passed as true and the cancellation token is not forwarded;
            // DeviceInfo must already be set or this dereferences null.
            var configuration = await DeviceInfo.GetConfiguration(true, true, true);
            return configuration.ConvertToCloudConfig(_conversionMode);
        }

        public void Abort()
        {
        }
    }
}
