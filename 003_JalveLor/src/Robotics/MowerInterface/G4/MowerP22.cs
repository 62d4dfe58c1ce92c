/*
 * Builds the component model for a variant that adds an HMI node and a separate cutting-motor
 * node. The constructor declares nodes, registers them in MowerInfo, then creates sensors first
 * and actuators and peripherals after. Keypad, LED, stop button and display talk over the HMI node
 * rather than the main node, and both cutting motors use the cutting-motor node instead of the
 * wheel motor node. No HandleEvent override is declared, and no jog wheel, headlights or second
 * battery is assigned.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP22 : MowerG4
{
    /// <summary>
    /// Same right-to-left index layout as MowerP21: on the front receiver right is 0, centre 1 and
    /// left 2, and the rear uses only 0 and 2.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 2;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 0;
    private const int RearLeftLoopSensorIndex = 2;
    private const int RearRightLoopSensorIndex = 0;

    public MowerP22(SendHelper sendHelper) : base(sendHelper)
    {
        // NODES
        var batteryNode = new MowerNode(42, "BMS");
        var mainNode = new MowerNode(40, "MainInstaller");
        var comBoardNode = new MowerNode(36, "ComBoard");
        var motorNode = new MowerNode(39, "MotorControl");
        // The id 45 node goes into MowerInfo's cutting-motor list and drives both
        // CuttingHeightMotor and CuttingDiskMotorA below.
        var cuttingMotorNode = new MowerNode(45, "CuttingMotor");
        var loopFrontNode = new MowerNode(43, "LoopReceiver_F");
        var loopRearNode = new MowerNode(43, "LoopReceiver_R");
        var magFrontNode = new MowerNode(41, "Magnetic3DSensor_F");
        var magRearNode = new MowerNode(41, "Magnetic3DSensor_R");
        var bleNode = new MowerNode(51, "WifiBle");
        var gpioNode = new MowerNode(50, "AccessoryHub");
        List<MowerNode> loopNodes = [loopFrontNode, loopRearNode];
        var radarNode = new MowerNode(52, "Radar");
        var rtkMowerNode = new MowerNode(46, "RTKMower");
        // Passed to MowerInfo in the argument after the cutting-motor list, where the other models
        // pass null, and used by Keypad, LedP22, StopButton and Display.
        var hmiNode = new MowerNode(32, "HMI");

        // MOWER INFO
        MowerInfo = new MowerInfo(this.SendHelper, MainNode, mainNode, batteryNode, comBoardNode, [motorNode],
            [magFrontNode, magRearNode], loopNodes, [cuttingMotorNode], hmiNode, null, bleNode, null, rtkMowerNode, gpioNode, radarNode, null, true,
            ExpireOneSecond);

        // SENSORS
        BatteryA = new BatteryP16(SendHelper, MainNode, batteryNode, true, ExpireOneSecond);
        FrostSensor = new FrostSensor(sendHelper, MainNode);
        LoopSensorA = new IndependentLoopSensor(SendHelper, loopFrontNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, loopFrontNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, loopFrontNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, loopRearNode, RearLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorE = new IndependentLoopSensor(SendHelper, loopRearNode, RearRightLoopSensorIndex, true, Expire200Ms);
        LiftSensorA = new IndependentLiftSensor(SendHelper, magFrontNode);
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, magFrontNode, true, Expire200Ms);
        CollisionSensorB = new IndependentCollisionSensor(SendHelper, magRearNode, true, Expire200Ms);

        // ACTUATORS
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, SendHelper, cuttingMotorNode, MainNode, true,
            Expire200Ms, 30);
        // Passes a null detector group and a null position table, unlike the other models, which
        // pass ImbalancedBladeDetectorGroupMain and a centre-disk table. How these nulls are
        // handled depends on CuttingDiskMotor.
        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, cuttingMotorNode, MainNode, true,
            ExpireOneSecond, null, null);

        Keypad = new KeypadP3(MowerInfo.GetMowerState, SendHelper, hmiNode);
        Led = new LedP22(SendHelper, hmiNode);

        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorNode, MainNode, false, true, Expire500Ms);

        // LoopSensorA and LoopSensorD, the front-left and rear-left sensors, must already exist
        // when they are cast to LoopSensor here.
        Settings = new MowerSettings(MainNode, (LoopSensor)LoopSensorA, (LoopSensor)LoopSensorD, SendHelper);
        Radar = new Radar(SendHelper, radarNode, MainNode);

        TiltSensorA = new TiltSensor(SendHelper, MainNode);

        MowerStatus = new MowerStatus(SendHelper, MainNode, batteryNode, mainNode);
        ComBoard = new ComBoard(comBoardNode, SendHelper, true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, MainNode, true, Expire200Ms);
        SoundUnit = new SoundUnit(SendHelper, MainNode, true, Expire200Ms);
        StopButton = new StopButton(SendHelper, hmiNode);
        Firmware = new Firmware(SendHelper, MainNode, mainNode);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        Display = new Display(SendHelper, hmiNode);
        WifiBle = new WifiBle(bleNode, sendHelper);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtkMowerNode, MainNode);
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtkMowerNode);
        ChargingSystem = new ChargingSystem(SendHelper, batteryNode);
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);

        // Colour-to-byte table given to Toplights: White maps to 0 and Orange to 1. The initial
        // capacity of 2 matches the entry count, so the dictionary never resizes during setup.
        var colorDictionary = new Dictionary<ToplightColor, byte>(2)
        {
            { ToplightColor.White, 0 },
            { ToplightColor.Orange, 1 }
        };
        Toplights = new Toplights(SendHelper, MainNode, colorDictionary);
    }
}
