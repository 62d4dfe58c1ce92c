/*
 * Collects part records for a drive unit from the link host's connected nodes and reads its
 * configuration through the shared base with default cloud conversion. For each node name the
 * device info expects, it finds the connected node by name. If that node is the battery management
 * node, it first asks the node for the battery pack's identifier and adds it as a separate
 * "battery" part. Every found node, including the battery node, is then also passed to the device
 * info for its own part data, so the battery node can yield two parts. The device info must be set
 * before parts or configuration are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JalveLor.Cpms;
using JalveLor.Linking;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics {
    public class DriveUnitDeviceQuery : DeviceQueryBase {
        private readonly ILinkHost _linkHost;

        private DriveUnitDeviceInfo _driveUnitDeviceInfo;
        /// <summary>
        /// Only these keys are copied out of a configuration by GetIdentifiers in the base class.
        /// </summary>
        protected override IReadOnlyList<string> DeviceIdentifiers { get; } = new[] { "serialnumber", "mmiboarduid", "comboarduid", "usboarduid", "mainboarduid", "hid" };

        public DriveUnitDeviceQuery(ILinkHost linkHost, DriveUnitDeviceInfo driveUnitDeviceInfo = null) : base(CloudConfigConversionMode.Default) {
            _linkHost = linkHost;
            _driveUnitDeviceInfo = driveUnitDeviceInfo;
        }

        /// <summary>
        /// Write-only, so the device info can be supplied after construction when the constructor
        /// received null.
        /// </summary>
        public DriveUnitDeviceInfo DriveUnitDeviceInfo { set => _driveUnitDeviceInfo = value; }

        public override bool SupportsSnapshot => false;
        protected override IDeviceInfo DeviceInfo => _driveUnitDeviceInfo;

        public override Task<SnapshotModel> ReadSnapshotAsync(IReadOnlyDictionary<string, string> defaultIdentifiers, CancellationToken cancel)
        {
            throw new NotSupportedException();
        }

        public override async Task<IEnumerable<Part>> ReadPartsAsync(CancellationToken cancel)
        {
            var parts = new List<Part>();
            var expectedNodeNames = _driveUnitDeviceInfo.GetAllExpectedNodes().Select(n => n.Name);
            foreach (var nodeName in expectedNodeNames)
            {
                var node = _linkHost.Nodes.FirstOrDefault(n => n.Name == nodeName);

                if (node == null)
                {
                    _logger.Warn("Could not find expected node: " + nodeName);
                    continue;
                }

                // Non-standard property not returned by DeviceInfo.GetPartDataForNodeAsync
                //If BMS then get the HID of the battery pack since GetPartDataForNodeAsync is not designed for that node
                if (node.Type == BmsNodeType || node.Name =="BMS")
                {
                    // Requires the node to implement IAlleZo. Waits up to 5000 ms.
                    var response = await ((IAlleZo)node).SendAsync("Battery.GetLandelioId()", cancel, 5000);
                    // A failed reply or an identifier that does not parse skips only the battery
                    // part; the node's own part is still read below.
                    if (response.ResponseResult.Equals(ResponseResult.Ok)
                        && HID.TryParse(response.OutParameters["landelioId"].ValueAsString, out var hid, false))
                    {
                        // Only the HID is set here; the battery part carries no other data.
                        var partData = new Part() { HID = hid };
                        partData.State.Add("positionDescription", "battery");
                        parts.Add(partData);
                    }
                }

                var nodePart = await _driveUnitDeviceInfo.GetPartDataForNodeAsync(new MowerNode(node));
                if (nodePart != null)
                {
                    var positionDescription = node.Name;
                    // An empty or whitespace node name falls back to the HID article number as the
                    // position description.
                    nodePart.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? nodePart.HID.ArticleNumber : positionDescription);
                    parts.Add(nodePart);
                }
            }

            return parts;
        }
    }
}
