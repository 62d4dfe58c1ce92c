using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JalveLor.Cpms;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Statistics;
using JalveLor.AlleZo;

namespace JalveLor.Robotics {
    /// <summary>
    /// Reads a connected mower's configuration, snapshot and parts through its mower interface.
    /// </summary>
    public class RoboticsDeviceQuery : DeviceQueryBase {
        private readonly IMower _mower;
        private readonly IAlleZo _alleZo;
        private readonly RoboticsLoginHandler _loginHandler;

        protected override IReadOnlyList<string> DeviceIdentifiers { get; } = new[] { "serialnumber", "mmiboarduid", "comboarduid", "usboarduid", "mainboarduid" };

        public RoboticsDeviceQuery(IMower mower, IAlleZo alleZo, RoboticsLoginHandler loginHandler) : base(CloudConfigConversionMode.Default) {
            _mower = mower;
            _alleZo = alleZo;
            _loginHandler = loginHandler;
        }

        public override bool SupportsSnapshot => true;

        protected override IDeviceInfo DeviceInfo => _mower.MowerInfo;

        /// <summary>
        /// The snapshot is read at service level; a failed login is logged and the mower answers what
        /// its login level allows. A snapshot without a serial number takes the default one.
        /// </summary>
        public override async Task<SnapshotModel> ReadSnapshotAsync(IReadOnlyDictionary<string, string> defaultIdentifiers, CancellationToken cancel)
        {
            if (!await _loginHandler.LoginServiceAsync())
            {
                _logger.Warn("Service login failed; reading the snapshot at the current login level");
            }

            var snapshot = await _mower.MowerInfo.GetSnapshot(true, true, true, true, true);
            if (snapshot != null && string.IsNullOrEmpty(snapshot.Serialnumber) && defaultIdentifiers != null
                && defaultIdentifiers.TryGetValue("serialnumber", out var serialNumber))
            {
                snapshot.Serialnumber = serialNumber;
            }

            return snapshot;
        }

        /// <summary>
        /// One part per linked node that reports one, its position being the node name.
        /// </summary>
        public override async Task<IEnumerable<Part>> ReadPartsAsync(CancellationToken cancel)
        {
            var parts = new List<Part>();
            foreach (var node in _alleZo.LinkHost.Nodes.ToList())
            {
                cancel.ThrowIfCancellationRequested();
                var partData = await _mower.MowerInfo.GetPartDataForNodeAsync(new MowerNode(node));
                if (partData != null)
                {
                    partData.State.Add("positionDescription", string.IsNullOrWhiteSpace(node.Name) ? partData.HID.ArticleNumber : node.Name);
                    parts.Add(partData);
                }
            }

            return parts;
        }
    }
}
