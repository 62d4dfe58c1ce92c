/*
 * Reference station variant with a Bluetooth node of id 37 and a separate RTK node of id 46, which
 * ReferenceStationNode receives alongside the main node.
 */
namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
///     Represents a EPOS G4 reference station.
/// </summary>
public class ReferenceStationEPOS : ReferenceStation
{
    public ReferenceStationEPOS(SendHelper sendHelper) : base(sendHelper)
    {
        var rtkNode = new MowerNode(46, "RTKRef");
        var bleNode = new MowerNode(37, "BSBLEPeripheral");
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        ReferenceStationNode = new ReferenceStationNode(MainNode, rtkNode, SendHelper);
    }
}
