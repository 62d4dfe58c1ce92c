/*
 * Builds the component set for this model, including a 3D magnetic sensor board, vision, radar,
 * RTK radio, a jog wheel and two cutting discs. The magnetic sensor node serves both lift and
 * collision sensing, and the RTK node serves both Rtk and Radio. The base MowerInfo is used with
 * the vision node added, so GetMowerState adds no model-specific flags. Jog wheel and Wifi events
 * are forwarded to their components.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP17 : MowerG4
{
    /// <summary>
    /// The front indices address channels on the front loop receiver from left to right; rear index
    /// 0 addresses the rear receiver node.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 2;
    private const int RearLeftLoopCenterIndex = 0;

    public MowerP17(SendHelper sendHelper) : base(sendHelper)
    {
        var bmsNode = new MowerNode(42, "BMS", null);
        var mainInstallerNode = new MowerNode(40, "MainInstaller", null);
        var comboardNode = new MowerNode(36, "ComBoard", null);
        var motorControlNode = new MowerNode(39, "MotorControl", null);
        var cuttingMotorNode = new MowerNode(45, "CuttingMotor", null);
        var frontLoopNode = new MowerNode(43, "LoopReceiver_F", null);
        var rearLoopNode = new MowerNode(43, "LoopReceiver_R", null);
        // The magnetic sensor node is listed in MowerInfo and serves both the lift sensor and the
        // collision sensor below.
        var magneticSensorNode = new MowerNode(41, "Magnetic3DSensor", null);
        var motorControlNodes = new List<MowerNode>
        {
            motorControlNode,
            cuttingMotorNode
        };
        var magneticSensorNodes = new List<MowerNode>
        {
            magneticSensorNode
        };
        var loopSensorNodes = new List<MowerNode>
        {
            frontLoopNode,
            rearLoopNode
        };
        // This single node (51) serves both BlueTooth and WifiBle.
        var wifiBleNode = new MowerNode(51, "WifiBle", null);
        var accessoryNode = new MowerNode(50, "AccessoryHub", null);
        var radarNode = new MowerNode(52, "Radar", null);
        var rtkMowerNode = new MowerNode(46, "RTKMower", null);
        var visionNode = new MowerNode(54, "Vision", null);

        // The vision, radar, accessory hub and RTK nodes are reported through MowerInfo. The
        // vision and accessory hub nodes are used nowhere else in this constructor.
        MowerInfo = new MowerInfo(SendHelper, MainNode, mainInstallerNode, bmsNode, comboardNode, motorControlNodes, magneticSensorNodes,
            loopSensorNodes, new List<MowerNode>(), null, null, wifiBleNode, null, rtkMowerNode, accessoryNode, radarNode, visionNode, true, ExpireOneSecond);
        FrostSensor = new FrostSensor(sendHelper, MainNode);
        LoopSensorA = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, rearLoopNode, RearLeftLoopCenterIndex, true, Expire200Ms);
        LiftSensorA = new IndependentLiftSensor(SendHelper, magneticSensorNode);
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, magneticSensorNode, cacheEnabled: true, Expire200Ms);
        // Unlike MowerP14, this layout does not depend on the device type: motor A always maps to
        // Front and motor B to Rear.
        var motorsForFrontDisc = new Dictionary<CuttingDiskPosition, int>
        {
            {
                CuttingDiskPosition.Front,
                0
            }
        };
        var motorsForRearDisc = new Dictionary<CuttingDiskPosition, int>
        {
            {
                CuttingDiskPosition.Rear,
                0
            }
        };
        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, cacheEnabled: true, ExpireOneSecond,
            ImbalancedBladeDetectorGroupMain, motorsForFrontDisc);
        CuttingDiskMotorB = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, cuttingMotorNode, MainNode, cacheEnabled: true, ExpireOneSecond,
            ImbalancedBladeDetectorGroupEdge, motorsForRearDisc);
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, cacheEnabled: true, Expire200Ms, 30);
        MowerStatus = new MowerStatus(SendHelper, MainNode, bmsNode ,mainInstallerNode, null);
        Radar = new Radar(sendHelper, radarNode, MainNode);
        BatteryA = new BatteryP16(SendHelper, MainNode, bmsNode, true, ExpireOneSecond);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        SoundUnit = new SoundUnit(SendHelper, MainNode, cacheEnabled: true, Expire200Ms);
        StopButton = new StopButton(SendHelper, MainNode);
        Display = new Display(SendHelper, MainNode);
        JogWheel = new JogWheel(SendHelper, MainNode);
        BlueTooth = new BlueTooth(wifiBleNode, SendHelper);
        Settings = new MowerSettings(MainNode, (IndependentLoopSensor)LoopSensorA, (IndependentLoopSensor)LoopSensorD, SendHelper);
        WifiBle = new WifiBle(wifiBleNode, sendHelper);
        ComBoard = new ComBoard(comboardNode, SendHelper, cacheEnabled: true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, comboardNode, cacheEnabled: true, Expire200Ms);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        // Radio and Rtk both talk through the RTK node.
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtkMowerNode);
        // Headlights and Led use the P21 variants; Led also reads through the installer node.
        Headlights = new HeadlightsP21(sendHelper, MainNode);
        Led = new LedP21(sendHelper, MainNode, mainInstallerNode);
        ChargingSystem = new ChargingSystem(SendHelper, bmsNode);
        Firmware = new Firmware(SendHelper, MainNode, mainInstallerNode);
    }

    public override void HandleEvent(string family, string command, IResponse e = null)
    {
        switch (family)
        {
            case "JogWheel":
                ((IEventComponent)JogWheel).HandleEvent(family, command, null);
                break;
            case "Wifi":
                ((IEventComponent)WifiBle).HandleEvent(family, command, e);
                break;
        }
    }
    /// <summary>
    /// Returns both disc motors for every device, motor A (front) and then motor B (rear).
    /// </summary>
    public override IReadOnlyList<ICuttingDiskMotor> GetCuttingDiskMotorsForGroup()
    {
        return new List<ICuttingDiskMotor>
        {
            CuttingDiskMotorA,
            CuttingDiskMotorB,
        };
    }
}
