using System;
using System.Threading.Tasks;
using JalveLor.Robotics.Models.Snapshot;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Device info of an accessory such as a station: a G4 mower info over the accessory's main and
    /// installer nodes only, with no snapshot.
    /// </summary>
    public class AccessoryDeviceInfo : MowerInfo
    {
        public AccessoryDeviceInfo(SendHelper sendHelper, MowerNode mainNode, MowerNode installerNode)
            : base(sendHelper, mainNode, installerNode, null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, true, TimeSpan.FromSeconds(1))
        {
        }

        public override Task<SnapshotModel> GetSnapshot(bool deviceInfo, bool systemSettings, bool timer, bool driveSettings, bool operatingData)
        {
            return Task.FromResult<SnapshotModel>(null);
        }
    }
}
