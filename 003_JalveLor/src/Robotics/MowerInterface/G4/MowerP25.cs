/*
 * Builds the component model for a variant with front and rear motor controllers, four corner
 * magnetic sensors plus a waist-angle sensor, and six loop sensors. The constructor declares every
 * node, registers the node lists with MowerInfo, then creates components bound to the front or
 * rear motor node, a corner magnetic node or the local main node. Three properties exist only on
 * this class, so callers must hold a MowerP25 to reach the rear wheel motor, the waist-angle
 * sensor and the switching-strip sensor. HandleEvent forwards only jog-wheel events.
 */
using System;
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP25 : MowerG4
{
    /// <summary>
    /// Here the front receiver counts left to right (left 0, right 2) while the rear counts right
    /// to left (right 0, left 2), and both use index 1 for the centre. MowerP21 and MowerP22 number
    /// the front the other way.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 2;
    private const int RearLeftLoopSensorIndex = 2;
    private const int RearCenterLoopSensorIndex = 1;
    private const int RearRightLoopSensorIndex = 0;

    public IWheelMotor WheelMotorB { get; set; }
    public IWaistAngleSensor WaistAngleSensor { get; set; }
    public ISwitchingStripSensor SwitchingStripSensor { get; set; }

    public MowerP25(SendHelper sendHelper) : base(sendHelper)
    {
        // Two nodes share id 40 under the names Main and MainInstaller. Most components use the
        // Main node, while MowerInfo, MowerStatus, Led and Firmware also get the MainInstaller
        // node.
        var mainNode = new MowerNode(40, "Main");
        var mainInstallerNode = new MowerNode(40, "MainInstaller");
        var batteryNode = new MowerNode(42, "BMS");
        var comBoardNode = new MowerNode(36, "ComBoard");
        var motorNodeF = new MowerNode(39, "MotorControl_F");
        var motorNodeR = new MowerNode(39, "MotorControl_R");
        var magSensorFrontRight = new MowerNode(41, "Magnetic3DSensor_FR");
        var magSensorFrontLeft = new MowerNode(41, "Magnetic3DSensor_FL");
        var magSensorRearRight = new MowerNode(41, "Magnetic3DSensor_RR");
        var magSensorRearLeft = new MowerNode(41, "Magnetic3DSensor_RL");
        var magSensorWaistAngle = new MowerNode(41, "Magnetic3DSensor_W");
        var loopReceiverFNode = new MowerNode(43, "LoopReceiver_F");
        var loopReceiverRNode = new MowerNode(43, "LoopReceiver_R");
        var ultrasonicNode = new MowerNode(35, "Ultrasonic");
        var bleNode = new MowerNode(37, "BLEPeripheral");
        var rtkMowerNode = new MowerNode(46, "RTKMower");

        // The motor, magnetic and loop node lists are passed to MowerInfo. The magnetic list has
        // the waist-angle node as its fifth entry.
        var motorNodes = new List<MowerNode> { motorNodeF, motorNodeR };
        List<MowerNode> magNodes = [magSensorFrontRight, magSensorFrontLeft, magSensorRearRight, magSensorRearLeft, magSensorWaistAngle];
        List<MowerNode> loopNodes = [loopReceiverFNode, loopReceiverRNode];

        MowerInfo = new MowerInfo(SendHelper, mainNode, mainInstallerNode, batteryNode, comBoardNode, motorNodes,
            magNodes, loopNodes, [], null, ultrasonicNode, bleNode, null, rtkMowerNode, null, null, null, true, ExpireOneSecond);

        // SENSORS
        BatteryA = new Battery(SendHelper, batteryNode, true, new TimeSpan(0, 0, 0, 1));
        BatteryB = new Battery(SendHelper, batteryNode, true, new TimeSpan(0, 0, 0, 1));

        Headlights = new Headlights(SendHelper, motorNodeF);
        // Each corner magnetic node backs one collision sensor and one lift sensor: A is front
        // right, B front left, C rear right and D rear left.
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, magSensorFrontRight, true, Expire200Ms);
        CollisionSensorB = new IndependentCollisionSensor(SendHelper, magSensorFrontLeft, true, Expire200Ms);
        CollisionSensorC = new IndependentCollisionSensor(SendHelper, magSensorRearRight, true, Expire200Ms);
        CollisionSensorD = new IndependentCollisionSensor(SendHelper, magSensorRearLeft, true, Expire200Ms);

        LiftSensorA = new IndependentLiftSensor(SendHelper, magSensorFrontRight);
        LiftSensorB = new IndependentLiftSensor(SendHelper, magSensorFrontLeft);
        LiftSensorC = new IndependentLiftSensor(SendHelper, magSensorRearRight);
        LiftSensorD = new IndependentLiftSensor(SendHelper, magSensorRearLeft);

        LoopSensorA = new IndependentLoopSensor(SendHelper, loopReceiverFNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, loopReceiverFNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, loopReceiverFNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, loopReceiverRNode, RearLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorE = new IndependentLoopSensor(SendHelper, loopReceiverRNode, RearCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorF = new IndependentLoopSensor(SendHelper, loopReceiverRNode, RearRightLoopSensorIndex, true, Expire200Ms);

        WaistAngleSensor = new WaistAngleSensor(SendHelper, magSensorWaistAngle);

        // Tilt is read from the front and rear motor nodes rather than from the main node used by
        // the other models.
        TiltSensorA = new TiltSensor(sendHelper, motorNodeF);
        TiltSensorB = new TiltSensor(sendHelper, motorNodeR);

        // ACTUATORS
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorNodeF, mainNode, true, true, Expire200Ms);
        WheelMotorB = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorNodeR, mainNode, false, true, Expire200Ms);
        Led = new Led(SendHelper, mainNode, mainInstallerNode);

        SwitchingStripSensor = new SwitchingStripSensor(SendHelper, mainNode, true, Expire200Ms);
        // The ultrasonic table maps Left to 0 and Right to 1, the same as in MowerP2Z.
        var ultrasonicSensorPositions = new Dictionary<UltrasonicSensorPosition, int>
        {
            { UltrasonicSensorPosition.Left, 0 },
            { UltrasonicSensorPosition.Right, 1 }
        };
        UltrasonicSensor = new UltrasonicSensor(SendHelper, ultrasonicNode, mainNode, true, Expire200Ms, ultrasonicSensorPositions);
        WaistAngleSensor = new WaistAngleSensor(SendHelper, magSensorWaistAngle);

        MowerStatus = new MowerStatus(SendHelper, mainNode, batteryNode, mainInstallerNode);
        // The cutting height motor sits on the front motor node, with a final argument of 38.
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, SendHelper, motorNodeF, mainNode, true, Expire200Ms, 38);

        var cuttingDiskMotorPositions = new Dictionary<CuttingDiskPosition, int>
        {
            { CuttingDiskPosition.Center, 0 },
        };
        CuttingDiskMotorA = new CuttingDiskMotor(
            MowerInfo.GetMowerState,
            SendHelper, motorNodeF, MainNode, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain, cuttingDiskMotorPositions);
        StopButton = new StopButton(SendHelper, mainNode);
        Security = new Security(SendHelper, motorNodeF, motorNodeR, mainNode);
        SoundUnit = new SoundUnit(SendHelper, mainNode, true, Expire200Ms);
        ComBoard = new ComBoard(comBoardNode, SendHelper, true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, mainNode, comBoardNode, true, Expire200Ms);
        Firmware = new Firmware(SendHelper, mainNode, mainInstallerNode);

        Settings = new MowerSettings(mainNode, (LoopSensor)LoopSensorA, (LoopSensor)LoopSensorD, SendHelper);
        Display = new Display(SendHelper, mainNode);
        JogWheel = new JogWheel(SendHelper, mainNode);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtkMowerNode);
        ChargingSystem = new ChargingSystem(SendHelper, batteryNode);
    }

    /// <summary>
    /// Only jog-wheel events are forwarded, always with a null response. Every other family,
    /// including Wifi, returns without action.
    /// </summary>
    public override void HandleEvent(string family, string command, IResponse? e = null)
    {
        if (family == "JogWheel")
        {
            ((IEventComponent)JogWheel).HandleEvent(family, command, null);
        }
    }

    /// <summary>
    /// Each call returns a new WaistAngleSensor bound to the given node and the shared SendHelper.
    /// The result is not stored, so the WaistAngleSensor property stays unchanged.
    /// </summary>
    public WaistAngleSensor GetCustomWaistAngleSensor(MowerNode magnetic3DNode)
    {
        return new WaistAngleSensor(SendHelper, magnetic3DNode);
    }
}
