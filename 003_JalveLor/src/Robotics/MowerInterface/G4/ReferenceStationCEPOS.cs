/*
 * Reference station variant whose Bluetooth uses node 51 and whose ReferenceStationNode receives
 * the main node for both of its node arguments.
 */
namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
///     Represents a CEPOS G4 reference station.
/// </summary>
public class ReferenceStationCEPOS : ReferenceStation
{
    public ReferenceStationCEPOS(SendHelper sendHelper) : base(sendHelper)
    {
        var blueToothNode = new MowerNode(51, "RSWifiBle");
        BlueTooth = new BlueTooth(blueToothNode, SendHelper);
        ReferenceStationNode = new ReferenceStationNode(MainNode, MainNode, SendHelper);
    }
}
