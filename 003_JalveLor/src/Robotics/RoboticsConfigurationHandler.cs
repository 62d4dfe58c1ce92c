/*
 * Applies a device configuration to the nodes of the linked device. The configuration is found in
 * the cloud by pncNumber, passed in directly, or read from a JSON file. The class also converts a
 * configuration file into the embedded format. Every apply path ends in ApplyAsync, which
 * remembers the configuration for HasAllExpectedNodes, matches each configured node to a linked
 * node by name and type, and hands that node's attributes, turned into ConfigItems, to
 * AlleZoConfiguration. The synchronous overloads block on the async work.
 */
namespace JalveLor.Robotics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cloud.Authentication;
    using Cloud.Configuration;
    using Interfaces;
    using Linking;
    using Newtonsoft.Json;
    using NLog;
    using JalveLor.AlleZo;
    using JalveLor.AlleZo.EmbeddedConfig;

    /// <summary>
    /// Applies cloud device configurations to the linked nodes of a mower, node by node through
    /// <see cref="AlleZoConfiguration"/>, and converts them to the embedded command format.
    /// </summary>
    public class RoboticsConfigurationHandler : IConfigurationHandler
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private readonly ILinkHost _linkHost;
        /// <summary>
        /// Both fields may be null; the profile only goes to ConfigurationManagement.FindAsync,
        /// while a null link host makes every apply return false.
        /// </summary>
        private readonly UserProfile _user;

        /// <summary>
        /// The configuration last found or applied; the expected nodes are checked against it.
        /// </summary>
        private DeviceConfiguration _configuration;

        public RoboticsConfigurationHandler(ILinkHost linkHost = null, UserProfile user = null)
        {
            _linkHost = linkHost;
            _user = user;
        }

        public async Task<bool> ApplyConfigurationAsync(string pncNumber)
        {
            var configuration = await ConfigurationManagement.FindAsync(_user, pncNumber, CancellationToken.None);
            if (configuration == null)
            {
                _log.Error($"No configuration found for {pncNumber}");
                return false;
            }

            return await ApplyAsync(configuration);
        }

        /// <summary>
        /// Blocks the calling thread until the lookup and the apply finish.
        /// </summary>
        public bool ApplyConfiguration(string pncNumber) => ApplyConfigurationAsync(pncNumber).GetAwaiter().GetResult();

        public bool ApplyConfiguration(DeviceConfiguration deviceConfiguration, IStatistics statistics = null)
        {
            var applied = ApplyAsync(deviceConfiguration).GetAwaiter().GetResult();
            if (statistics != null)
            {
                // The statistics record only whether the whole apply succeeded.
                statistics.Passed = applied;
            }

            return applied;
        }

        /// <summary>
        /// A missing or unparsable file throws out of this method instead of returning false.
        /// </summary>
        public bool ApplyConfigurationFromFile(string filePath) => ApplyConfiguration(ReadConfiguration(filePath));

        public bool HasAllExpectedNodes(List<ConfigNode> nodes)
        {
            // Returns false until ApplyAsync has stored a configuration that has a node list.
            // Otherwise it is true when each expected name-and-type pair appears among the given
            // nodes; extra nodes are allowed. For example, expected {A:x} against nodes {A:x, B:y}
            // gives true, and an empty expected list always gives true.
            return _configuration?.Nodes != null && nodes != null
                   && _configuration.Nodes.All(expected => nodes.Any(n => n.Name == expected.Name && n.Type == expected.Type));
        }

        public bool ConvertConfigToEmbeddedFormat(string configFile, string embeddedFile)
        {
            try
            {
                var configuration = ReadConfiguration(configFile);
                var alleZoConfiguration = new AlleZoConfiguration();
                // Nodes are converted one after another, each blocking until done, in the
                // configuration's order.
                var embedded = new EmbeddedConfiguration
                {
                    DeviceGroup = configuration.DeviceGroup,
                    DeviceType = configuration.DeviceType,
                    DeviceVariant = configuration.DeviceVariant,
                    Revision = configuration.Revision,
                    Version = configuration.Version,
                    Nodes = configuration.Nodes.Select(node => alleZoConfiguration
                        .GetNodeInEmbeddedFormatAsync(node, ToConfigItems(node), CancellationToken.None).GetAwaiter().GetResult()).ToArray()
                };
                File.WriteAllText(embeddedFile, JsonConvert.SerializeObject(embedded, Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                // Any failure, whether reading, converting or writing, is logged and reported as
                // false instead of being thrown.
                _log.Error(e, $"Could not convert {configFile} to the embedded format");
                return false;
            }
        }

        /// <summary>
        /// Every configured node must be linked; the first node that is missing or refuses a value
        /// ends the run.
        /// </summary>
        private async Task<bool> ApplyAsync(DeviceConfiguration configuration)
        {
            // Stored before the link check, so HasAllExpectedNodes compares against this
            // configuration even when nothing could be applied.
            _configuration = configuration;
            if (_linkHost == null)
            {
                _log.Error("No linked device to apply the configuration to");
                return false;
            }

            var alleZoConfiguration = new AlleZoConfiguration();
            // A configuration without nodes counts as applied successfully.
            foreach (var configNode in configuration.Nodes ?? new List<ConfigNode>())
            {
                // A node matches only when both its name and its type are equal; the first match
                // is used.
                var node = _linkHost.Nodes.FirstOrDefault(n => n.Name == configNode.Name && n.Type == configNode.Type);
                if (node == null)
                {
                    _log.Error($"Configured node {configNode.Name}:{configNode.Type} is not linked");
                    return false;
                }

                // A refusal stops the loop, so later nodes are not touched.
                if (!await alleZoConfiguration.ApplyAsync(node, ToConfigItems(configNode), CancellationToken.None))
                {
                    return false;
                }
            }

            return true;
        }

        private static DeviceConfiguration ReadConfiguration(string filePath)
            => JsonConvert.DeserializeObject<DeviceConfiguration>(File.ReadAllText(filePath));

        private static List<ConfigItem> ToConfigItems(ConfigNode node)
        {
            // Missing attribute or value lists become empty. Each value is keyed by its Parameter,
            // so two values with the same Parameter make ToDictionary throw.
            return (node.Attributes ?? new List<ConfigAttribute>()).Select(attribute => new ConfigItem
            {
                Family = attribute.Family,
                Name = attribute.Name,
                Index = attribute.Index,
                UseGetter = attribute.UseGetter,
                Values = (attribute.Values ?? new List<ConfigAttributeValue>()).ToDictionary(v => v.Parameter, v => v.Value)
            }).ToList();
        }
    }
}
