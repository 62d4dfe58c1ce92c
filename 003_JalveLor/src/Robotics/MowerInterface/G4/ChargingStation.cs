using System;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    ///     Represents a G4 charging station: a linked device with a charging station board and no
    ///     main board.
    /// </summary>
    public class ChargingStation : MowerG4
    {
        public ChargingStation(SendHelper sendHelper, Version mainBoardType) : base(sendHelper)
        {
            // The main and installer nodes share type 33 and differ only by name.
            MainNode = new MowerNode(33, "ChargingStation");
            var installerNode = new MowerNode(33, "Installer");

            Security = new Security(SendHelper, null, null, MainNode);
            Firmware = new Firmware(SendHelper, MainNode, installerNode);
            FileSystem = new FileSystem(SendHelper, MainNode, null);
            MowerInfo = new AccessoryDeviceInfo(SendHelper, MainNode, installerNode);
            ComponentInfo = new ChargingStationComponent(MainNode, SendHelper, false, TimeSpan.MaxValue);
            ChargingStationNode = new ChargingStationNode(MainNode, SendHelper);
            ErrorMessageHandler = new ErrorMessageHandler(SendHelper, MainNode);
        }

        public ChargingStationComponent ComponentInfo { get; }

        public IChargingStationNode ChargingStationNode { get; }

        public ErrorMessageHandler ErrorMessageHandler { get; }
    }
}
