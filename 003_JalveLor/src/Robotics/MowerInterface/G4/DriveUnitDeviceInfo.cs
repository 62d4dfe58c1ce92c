using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Device info of a drive unit: the mower without its cutting deck (whose boards
    /// CuttingDeckDeviceInfo reads), configured as a mower info over the drive unit's own nodes.
    /// </summary>
    public class DriveUnitDeviceInfo : DeviceInfoG4
    {
        private readonly MowerInfo _mowerInfo;

        public DriveUnitDeviceInfo(SendHelper sendHelper) : base(sendHelper)
        {
            _mowerInfo = new MowerInfo(sendHelper, new MowerNode(40, "Main"), new MowerNode(40, "MainInstaller"),
                new MowerNode(42, "BMS"), new MowerNode(36, "ComBoard"), new List<MowerNode> { new(39, "MotorControl") },
                new List<MowerNode> { new(41, "Magnetic3DSensor_RR"), new(41, "Magnetic3DSensor_RL") },
                new List<MowerNode> { new(43, "LoopReceiver_RR"), new(43, "LoopReceiver_RL") }, new List<MowerNode>(),
                new MowerNode(32, "HMI"), null, new MowerNode(37, "BLEPeripheral"), null, new MowerNode(46, "RTKMower"), null, null,
                null, true, TimeSpan.FromSeconds(1));
        }

        public override Task<Configuration> GetConfiguration(bool hasComboard = true, bool hasHmi = true, bool hasUltrasonic = true)
            => _mowerInfo.GetConfiguration(hasComboard, hasHmi, hasUltrasonic);

        internal IReadOnlyList<MowerNode> GetAllExpectedNodes() => _mowerInfo.GetAllNodes();
    }
}
