/*
 * Builds the component model for a variant without separate magnetic, loop or battery nodes, so
 * MowerInfo gets a null battery node, an empty magnetic list and null loop nodes. Collision, lift
 * and loop sensors are created on the inherited MainNode and are given a position or index instead
 * of their own node. Both batteries read through the motor node by index. Settings and MowerStatus
 * use P2Z-specific subclasses, and the charging system receives no node.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP2Z : MowerG4
{
    /// <summary>
    /// Four loop indices on a single sensor source: front right 0, front centre 1, rear right 2,
    /// rear left 3.
    /// </summary>
    private const int FrontRightLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int RearRightLoopSensorIndex = 2;
    private const int RearLeftLoopSensorIndex = 3;

    public MowerP2Z(SendHelper sendHelper) : base(sendHelper)
    {
        var motorNode = new MowerNode(39, "MotorControl");
        var mainNode = new MowerNode(40, "MainInstaller");
        var comBoardNode = new MowerNode(36, "ComBoard");
        var bleNode = new MowerNode(37, "BLEPeripheral");
        var ultrasonicNode = new MowerNode(35, "Ultrasonic");
        var rtkMowerNode = new MowerNode(46, "RTKMower");

        // MOWER INFO
        MowerInfo = new MowerInfo(SendHelper, MainNode, mainNode, null, comBoardNode, [motorNode],
            [], null, [], null, ultrasonicNode, bleNode, null, rtkMowerNode, null, null, null, true, ExpireOneSecond);

        Security = new Security(SendHelper, null, motorNode, MainNode);

        // Each collision and lift sensor passes a position and 0 to the same MainNode, so the
        // position value, not the node, tells them apart.
        CollisionSensorA = new CollisionSensor(SendHelper, MainNode, MagneticSensorPosition.FrontCenter, 0);
        CollisionSensorB = new CollisionSensor(SendHelper, MainNode, MagneticSensorPosition.RearLeft, 0);
        CollisionSensorC = new CollisionSensor(SendHelper, MainNode, MagneticSensorPosition.RearRight, 0);
        LiftSensorA = new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Right, 0);
        LiftSensorB = new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Left, 0);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorNode, MainNode, false, true, Expire500Ms);
        // The letter order here differs from the other models: A is front centre, B rear right, C
        // rear left and D front right.
        LoopSensorA = new LoopSensor(SendHelper, MainNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new LoopSensor(SendHelper, MainNode, RearRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new LoopSensor(SendHelper, MainNode, RearLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new LoopSensor(SendHelper, MainNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        // Settings therefore receives the front-centre and front-right sensors, where MowerP21,
        // MowerP22 and MowerP25 pass front-left and rear-left. The casts cannot fail because these
        // sensors are created as LoopSensor.
        Settings = new MowerSettingsP2Z(MainNode, (LoopSensor)LoopSensorA, (LoopSensor)LoopSensorD, SendHelper);

        // Theme table for HeadlightsWithTheme: solid orange maps to 0 and flashing orange to 1.
        var headlightPositions = new Dictionary<HeadlightTheme, int>
        {
            { HeadlightTheme.HeadlightsSolidOrange, 0 },
            { HeadlightTheme.HeadlightsFlashingOrange, 1 }
        };
        Headlights = new HeadlightsWithTheme(SendHelper, headlightPositions, MainNode);

        // Both batteries use the motor node and are told apart only by index 0 and 1.
        BatteryA = new BatteryG3Based(sendHelper, motorNode, 0, true, ExpireOneSecond);
        BatteryB = new BatteryG3Based(sendHelper, motorNode, 1, true, ExpireOneSecond);

        // The final argument is 40 here, compared with 30 on MowerP21 and MowerP22 and 38 on
        // MowerP25.
        CuttingHeightMotor = new CuttingHeightMotor(
            MowerInfo.GetMowerState,
            sendHelper, motorNode, MainNode, true, Expire200Ms, 40);

        var cuttingDiskMotorPositions = new Dictionary<CuttingDiskPosition, int>
        {
            { CuttingDiskPosition.Center, 0 },
        };
        CuttingDiskMotorA = new CuttingDiskMotor(
            MowerInfo.GetMowerState,
            sendHelper, motorNode, MainNode, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain, cuttingDiskMotorPositions);
        TiltSensorA = new TiltSensor(sendHelper, MainNode);

        var ultrasonicSensorPositions = new Dictionary<UltrasonicSensorPosition, int>
        {
            { UltrasonicSensorPosition.Left, 0 },
            { UltrasonicSensorPosition.Right, 1 }
        };
        UltrasonicSensor = new UltrasonicSensor(SendHelper, ultrasonicNode, MainNode, true, Expire200Ms, ultrasonicSensorPositions);

        // MowerStatusP2Z takes the state delegate and null for its battery node, matching the null
        // battery node given to MowerInfo.
        MowerStatus = new MowerStatusP2Z(MowerInfo.GetMowerState, sendHelper, MainNode, null, mainNode, motorNode, true, Expire200Ms);
        ComBoard = new ComBoard(comBoardNode, SendHelper, true, Expire200Ms);
        // Gps gets the RTK mower node as its second node, where MowerP21 and MowerP22 pass
        // MainNode and MowerP25 passes the com-board node.
        Gps = new Gps(MowerInfo.GetMowerState, sendHelper, MainNode, rtkMowerNode, true, Expire200Ms);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        SoundUnit = new SoundUnit(SendHelper, MainNode, true, Expire200Ms);
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtkMowerNode);
        StopButton = new StopButton(SendHelper, MainNode);
        Firmware = new Firmware(SendHelper, MainNode, mainNode);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        // Among these models, MainSwitch is assigned only here, on the motor node.
        MainSwitch = new MainSwitch(motorNode, SendHelper);
        ChargingSystem = new ChargingSystem(SendHelper, null);
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);
    }
}
