/*
 * Collects part records for a cutting deck from the link host's connected nodes, and reads its
 * configuration through the shared base with the cutting-deck prefix dropped during cloud
 * conversion. ReadPartsAsync walks the node names the device info expects, matches each to a
 * connected node by name, and asks the device info for that node's part data, tagging each result
 * with a position description. The device info must be set, through the constructor or the setter,
 * before parts or configuration are read. Snapshots are not offered, and reading one throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JalveLor.Cpms;
using JalveLor.Linking;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Statistics;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics {
    public class CuttingDeckDeviceQuery : DeviceQueryBase {
        private readonly ILinkHost _linkHost;
        private CuttingDeckDeviceInfo _cuttingDeckDeviceInfo;

        /// <summary>
        /// Only these keys are copied out of a configuration by GetIdentifiers in the base class.
        /// </summary>
        protected override IReadOnlyList<string> DeviceIdentifiers { get; } = new[] { "serialnumber", "controlboardfrontuid", "hid" };

        public CuttingDeckDeviceQuery(ILinkHost linkHost, CuttingDeckDeviceInfo info = null) : base(CloudConfigConversionMode.IgnoreCuttingDeckPrefix) {
            _linkHost = linkHost;
            CuttingDeckDeviceInfo = info;
        }

        public override bool SupportsSnapshot => false;

        /// <summary>
        /// Write-only, so the device info can be supplied after construction when the constructor
        /// received null.
        /// </summary>
        public CuttingDeckDeviceInfo CuttingDeckDeviceInfo { set => _cuttingDeckDeviceInfo = value; }

        protected override IDeviceInfo DeviceInfo => _cuttingDeckDeviceInfo;

        public override Task<SnapshotModel> ReadSnapshotAsync(IReadOnlyDictionary<string, string> defaultIdentifiers, CancellationToken cancel)
        {
            throw new NotSupportedException();
        }

        public override async Task<IEnumerable<Part>> ReadPartsAsync(CancellationToken cancel)
        {
            var parts = new List<Part>();
            var expectedNodeNames = _cuttingDeckDeviceInfo.GetAllExpectedNodes().Select(n => n.Name);
            foreach (var nodeName in expectedNodeNames)
            {
                // The first node with an equal name is used, and a missing node is only logged and
                // skipped, so one absent node does not fail the whole read.
                var node = _linkHost.Nodes.FirstOrDefault(n => n.Name == nodeName);

                if (node == null)
                {
                    _logger.Warn("Could not find expected node: " + nodeName);
                    continue;
                }

                // Non-standard properties that are not returned by DeviceInfo.GetPartDataForNodeAsync
                var partData = await _cuttingDeckDeviceInfo.GetPartDataForNodeAsync(new MowerNode(node));
                // A null result means no part for this node, so nothing is added.
                if (partData != null)
                {
                    var postitionDescription = node.Name;
                    // An empty or whitespace node name falls back to the HID article number as the
                    // position description.
                    partData.State.Add("positionDescription", string.IsNullOrWhiteSpace(postitionDescription) ? partData.HID.ArticleNumber : postitionDescription);
                    parts.Add(partData);
                }
            }

            return parts;
        }
    }
}
