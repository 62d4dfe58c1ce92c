/*
 * Builds the component set for this model from fixed node addresses, with separate boards for the
 * BMS, motor control, the cutting motor, the loop receivers, radar, RTK and the combined Wi-Fi/BLE
 * node. The device type byte chooses the cutting disc layout: types 34 and 36 have a single rear
 * disc, and other types have a front and a rear disc. The byte is stored so that
 * GetCuttingDiskMotorsForGroup returns a list matching the layout the constructor chose. Only Wifi
 * events are forwarded.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP14 : MowerG4
{
    /// <summary>
    /// The front indices select channels on the front loop receiver. The rear index selects a
    /// channel on the rear receiver, so index 0 is used on both nodes.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 2;
    private const int RearLeftLoopCenterIndex = 0;
    /// <summary>
    /// Stored only so that GetCuttingDiskMotorsForGroup can repeat the layout choice made in the
    /// constructor.
    /// </summary>
    private readonly byte _deviceType;

    public MowerP14(SendHelper sendHelper, byte deviceType) : base(sendHelper)
    {
        var bmsNode = new MowerNode(42, "BMS", null);
        var mainInstallerNode = new MowerNode(40, "MainInstaller", null);
        var comboardNode = new MowerNode(36, "ComBoard", null);
        var motorControlNode = new MowerNode(39, "MotorControl", null);
        var cuttingMotorNode = new MowerNode(45, "CuttingMotor", null);
        // The front and rear loop receivers share address 43 and are told apart only by name.
        var frontLoopNode = new MowerNode(43, "LoopReceiver_F", null);
        var rearLoopNode = new MowerNode(43, "LoopReceiver_R", null);
        var motorControlNodes = new List<MowerNode>
        {
            motorControlNode,
            cuttingMotorNode
        };
        var loopSensorNodes = new List<MowerNode>
        {
            frontLoopNode,
            rearLoopNode
        };
        var accessoryNode = new MowerNode(50, "AccessoryHub", null);
        var radarNode = new MowerNode(52, "Radar", null);
        var rtkMowerNode = new MowerNode(46, "RTKMower", null);
        var bleNode = new MowerNode(51, "WifiBle", null);

        _deviceType = deviceType;
        // Uses the base MowerInfo, so no extra Locked or Folded query is made. The magnetic sensor
        // and cutting disc node lists are empty.
        MowerInfo = new MowerInfo(SendHelper, MainNode, mainInstallerNode, bmsNode, comboardNode, motorControlNodes, new List<MowerNode>(), loopSensorNodes,
            new List<MowerNode>(), null, null, bleNode, null, rtkMowerNode, accessoryNode, radarNode, null, true, ExpireOneSecond);
        MowerStatus = new MowerStatusP14(SendHelper, MainNode, bmsNode, mainInstallerNode,null);
        Firmware = new Firmware(SendHelper, MainNode, mainInstallerNode);
        LoopSensorA = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, rearLoopNode, RearLeftLoopCenterIndex, true, Expire200Ms);
        // Settings gets the front-left and rear loop sensors. Both casts hold because these were
        // created as IndependentLoopSensor just above.
        Settings = new MowerSettings(MainNode, (IndependentLoopSensor)LoopSensorA, (IndependentLoopSensor)LoopSensorD, SendHelper);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        SoundUnit = new SoundUnit(SendHelper, MainNode, true, Expire200Ms);
        BatteryA = new BatteryP16(SendHelper, MainNode, bmsNode, true, ExpireOneSecond);
        Keypad = new KeypadP14(MowerInfo.GetMowerState, SendHelper);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        LiftSensorA = new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Front, 1);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, isFront: false, true, Expire500Ms);
        // Example: device type 34 maps motor 0 of motor A to Rear, while device type 20 maps it to
        // Front.
        var motorsForFrontDisc = new Dictionary<CuttingDiskPosition, int>
        {
            {
                GetMainCuttingDiskPosition(HasRearMotorOnly(deviceType)),
                0
            }
        };
        // For types 34 and 36, motor B gets no position map, because motor A already owns the
        // single disc.
        var motorsForRearDisc = HasRearMotorOnly(deviceType)
            ? null
            : new Dictionary<CuttingDiskPosition, int>
            {
                {
                    CuttingDiskPosition.Rear,
                    0
                }
            };

        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, cacheEnabled: true, ExpireOneSecond,
            ImbalancedBladeDetectorGroupMain, motorsForFrontDisc);
        // Motor B is still created on the cutting motor node when its map is null; only the group
        // list leaves it out.
        CuttingDiskMotorB = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, cuttingMotorNode, MainNode, cacheEnabled: true, ExpireOneSecond,
            ImbalancedBladeDetectorGroupEdge, motorsForRearDisc);
        StopButton = new StopButtonP14(SendHelper, MainNode);
        ComBoard = new ComBoard(comboardNode, SendHelper, cacheEnabled: true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, comboardNode, cacheEnabled: true, Expire200Ms);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        ChargingSystem = new ChargingSystem(SendHelper, bmsNode);
        Radar = new Radar(sendHelper, radarNode, MainNode);
        WifiBle = new WifiBle(bleNode, SendHelper);
    }

    public override void HandleEvent(string family, string command, IResponse e = null)
    {
        switch (family)
        {
            // WifiBle is assigned at the end of the constructor, so this cast reaches a component
            // built there.
            case "Wifi":
                ((IEventComponent)WifiBle).HandleEvent(family, command, e);
                break;
        }
    }

    /// <summary>
    /// Example: device type 36 returns only motor A, and any other type returns A and then B.
    /// </summary>
    public override IReadOnlyList<ICuttingDiskMotor> GetCuttingDiskMotorsForGroup()
    {
        return HasRearMotorOnly(_deviceType)
            ? new List<ICuttingDiskMotor>
            {
                CuttingDiskMotorA
            }
            : new List<ICuttingDiskMotor>
            {
                CuttingDiskMotorA,
                CuttingDiskMotorB
            };
    }

    /// <summary>
    /// The constructor and GetCuttingDiskMotorsForGroup both use this check, so the two layouts
    /// agree.
    /// </summary>
    private static bool HasRearMotorOnly(byte deviceType) => deviceType is 34 or 36;

    private static CuttingDiskPosition GetMainCuttingDiskPosition(bool hasRearMotorOnly) => hasRearMotorOnly ? CuttingDiskPosition.Rear : CuttingDiskPosition.Front;
}
