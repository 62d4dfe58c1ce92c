/*
 * Models a G4 reference station as a MowerG4 whose components work through a main node with id 49.
 * A separate installer node with the same id is used only for device info. Subclasses add
 * Bluetooth and ReferenceStationNode, which this class leaves unset.
 */
using System;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
///     Represents a G4 reference station.
/// </summary>
public class ReferenceStation : MowerG4
{
    public ReferenceStation(SendHelper sendHelper) : base(sendHelper)
    {
        MainNode = new MowerNode(49, "RefStn");
        var installerNode = new MowerNode(49, "Installer");

        // Security, firmware and file system receive null in place of their other node arguments.
        Security = new Security(SendHelper, null, null, MainNode);
        Firmware = new Firmware(SendHelper, MainNode, null);
        FileSystem = new FileSystem(SendHelper, MainNode, null);
        MowerInfo = new AccessoryDeviceInfo(SendHelper, MainNode, installerNode);
        ComponentInfo = new ReferenceStationComponent(MainNode, SendHelper, false, TimeSpan.MaxValue);
        ErrorMessageHandler = new ErrorMessageHandler(SendHelper, MainNode);
    }

    /// <inheritdoc />
    public ReferenceStationComponent ComponentInfo { get; protected set; }
    
    /// <inheritdoc />
    public ReferenceStationNode ReferenceStationNode { get; protected set; }

    /// <inheritdoc />
    public ErrorMessageHandler ErrorMessageHandler { get; protected set; }
}
