/*
 * Demo mower model that ModelMapper creates for the id "P16". It keeps the battery and temporary
 * file system set by MowerModelBase and replaces the name, hardware identity and node list. Unlike
 * P005, it sets no SecurityCode.
 */
using Robotics.ConsumerProgramming.DemoMower.Models.NotSupported;
using Robotics.DemoMower.Models;
using System.Collections.Generic;

namespace Robotics.ConsumerProgramming.DemoMower.Models.NotSupported
{
    public class P16 : MowerModelBase
    {
        public P16()
        {
            this.UniqueName = "Not Supported - P16";

            // Fill all model with hardware information
            this.System.SerialNumber = 777702904;
            // MediaHelper.GetBlobName has no case for device type 28, so it returns null for this
            // model, while P005's type 29 resolves to a media folder.
            this.System.DeviceType = 28;
            this.System.DeviceVariant = 1;

            // This list replaces any Nodes value set by the base constructor. Two entries share
            // the leading value 43 and differ only in their second and constructor arguments.
            this.Nodes = new List<NodeModel>
            {
                new(40, "Main", "40.3_Main-App-P16_68.3", NodeName.Unknown, null, new(27, 7)),
                new(37, "BLEPeripheral", "37.3_BLE-App-Peripheral_54.1", NodeName.Unknown, null, new(27, 4)),
                new(36, "ComBoard", "36.4_Com-App_54.1", NodeName.Unknown, null, new(24, 4)),
                new(43, "LoopReceiver_F", "43.1_LoopReceiver-App_54.2", NodeName.Unknown, null, new(26, 2)),
                new(43, "LoopReceiver_R", "43.1_LoopReceiver-App_54.2", NodeName.Unknown, null, new(26, 6)),
                new(39, "MotorControl", "39.3_MotorControl-App_54.2", NodeName.Unknown, null, new(29, 1)),
                new(32, "HMI", "32.17_HMI-App-P16_54.3", NodeName.Unknown, null, new(27, 4)),
        };
        }
    }
}
