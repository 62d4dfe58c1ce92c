/*
 * Builds the component model for one mower variant: the constructor declares bus nodes by id and
 * name, registers them with a MowerInfo, then creates each sensor and actuator bound to the node
 * it talks over and the shared SendHelper. Order matters: MowerInfo is assigned before any
 * component that takes MowerInfo.GetMowerState, and loop sensors A and D exist before
 * MowerSettings reads them. HandleEvent routes incoming events by family to the jog wheel or Wi-Fi
 * component and ignores all other families.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP21 : MowerG4
{
    /// <summary>
    /// Sensor indices within a loop receiver count from the right. On the front receiver right is
    /// 0, centre 1 and left 2; no rear sensor here uses index 1.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 2;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 0;
    private const int RearLeftLoopSensorIndex = 2;
    private const int RearRightLoopSensorIndex = 0;

    public MowerP21(SendHelper sendHelper) : base(sendHelper)
    {
        // NODES
        var batteryNode = new MowerNode(42, "BMS");
        var mainNode = new MowerNode(40, "MainInstaller");
        var comBoardNode = new MowerNode(36, "ComBoard");
        var motorNode = new MowerNode(39, "MotorControl");
        // The front and rear loop receivers share id 43 and differ only in their name string.
        var loopFrontNode = new MowerNode(43, "LoopReceiver_F");
        var loopRearNode = new MowerNode(43, "LoopReceiver_R");
        var bleNode = new MowerNode(51, "WifiBle");
        var gpioNode = new MowerNode(50, "AccessoryHub");
        var loopNodes = new List<MowerNode> { loopFrontNode, loopRearNode };
        var radarNode = new MowerNode(52, "Radar");
        var rtkMowerNode = new MowerNode(46, "RTKMower");
        var visionNode = new MowerNode(54, "Vision");
        var magneticFrontNode = new MowerNode(41, "Magnetic3DSensor");

        // MOWER INFO
        MowerInfo = new MowerInfo(this.SendHelper, MainNode, mainNode, batteryNode, comBoardNode, [motorNode],
            [magneticFrontNode], loopNodes, [], null, null, bleNode, null, rtkMowerNode, gpioNode, radarNode, visionNode, true,
            ExpireOneSecond);
        FrostSensor = new FrostSensor(sendHelper, MainNode);
        Security = new Security(this.SendHelper, null, motorNode, MainNode);

        LiftSensorA = new IndependentLiftSensor(this.SendHelper, magneticFrontNode);
        // GetMowerState is bound to the MowerInfo instance assigned above at the moment the
        // delegate is created, so MowerInfo must be set first. Reassigning MowerInfo later does
        // not change the delegates already held by WheelMotor, CuttingHeightMotor,
        // CuttingDiskMotorA, Gps, Rtk and Radio.
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, this.SendHelper, motorNode, MainNode, false, true, Expire500Ms);
        LoopSensorA = new IndependentLoopSensor(this.SendHelper, loopFrontNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(this.SendHelper, loopFrontNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(this.SendHelper, loopFrontNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(this.SendHelper, loopRearNode, RearLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorE = new IndependentLoopSensor(this.SendHelper, loopRearNode, RearRightLoopSensorIndex, true, Expire200Ms);

        // The casts need the loop sensors to derive from LoopSensor, otherwise construction throws
        // InvalidCastException. LoopSensorA (front left) and LoopSensorD (rear left) must be
        // assigned before this line, because a cast of an unassigned null property would pass null
        // through.
        Settings = new MowerSettings(MainNode, (LoopSensor)LoopSensorA, (LoopSensor)LoopSensorD, SendHelper);
        Radar = new Radar(this.SendHelper, radarNode, MainNode);

        Led = new LedP21(this.SendHelper, MainNode, mainNode);
        Headlights = new HeadlightsP21(this.SendHelper, MainNode);
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, magneticFrontNode, true, Expire200Ms);

        BatteryA = new BatteryP16(this.SendHelper, MainNode, batteryNode, true, ExpireOneSecond);
        BatteryB = new BatteryP16(this.SendHelper, MainNode, batteryNode, true, ExpireOneSecond);

        // The final argument, 30, is model-specific: MowerP25 passes 38 and MowerP2Z passes 40 for
        // the same parameter.
        CuttingHeightMotor = new CuttingHeightMotor(
            MowerInfo.GetMowerState,
            SendHelper, motorNode, MainNode, true, Expire200Ms, 30);

        // The disk motor table maps the single centre disk to position 0. MowerP22 passes null for
        // both this table and the blade detector group.
        var cuttingDiskMotorPositions = new Dictionary<CuttingDiskPosition, int>
        {
            { CuttingDiskPosition.Center, 0 },
        };
        CuttingDiskMotorA = new CuttingDiskMotor(
            MowerInfo.GetMowerState,
            SendHelper, motorNode, MainNode, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain, cuttingDiskMotorPositions);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        MowerStatus = new MowerStatus(SendHelper, MainNode, batteryNode, mainNode);

        ComBoard = new ComBoard(comBoardNode, SendHelper, true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, MainNode, true, Expire200Ms);

        SoundUnit = new SoundUnit(SendHelper, MainNode, true, Expire200Ms);
        StopButton = new StopButton(SendHelper, MainNode);
        Display = new Display(SendHelper, MainNode);
        Firmware = new Firmware(SendHelper, MainNode, mainNode);
        JogWheel = new JogWheel(SendHelper, MainNode);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        WifiBle = new WifiBle(bleNode, sendHelper);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtkMowerNode);
        ChargingSystem = new ChargingSystem(SendHelper, batteryNode);
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);
    }

    /// <summary>
    /// Only the JogWheel and Wifi families are forwarded. The component is cast to IEventComponent
    /// at dispatch, so it must implement that interface or the call throws.
    /// </summary>
    public override void HandleEvent(string family, string command, IResponse? e = null)
    {
        switch (family)
        {
            // The jog wheel always receives a null response, while Wifi gets the caller's e
            // unchanged.
            case "JogWheel":
                ((IEventComponent)JogWheel).HandleEvent(family, command, null);
                break;
            case "Wifi":
                ((IEventComponent)WifiBle).HandleEvent(family, command, e);
                break;
            // Unknown families are ignored without error, and base.HandleEvent is not called.
            default:
                break;
        }
    }
}
