/*
 * Builds the component model for one mower variant. The constructor creates a descriptor for each
 * hardware node, groups related nodes into lists, and hands each subsystem the node or nodes it
 * talks to, along with the shared SendHelper and expiry settings. MowerInfo is created early
 * because later components take its GetMowerState method. The two public methods send blade motor
 * commands to whichever cutting motor node the caller supplies: one prepares a rotation evaluation
 * and the other reads its result. Neither method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP3 : MowerG4
{
    /// <summary>
    /// Indices passed to each IndependentLoopSensor together with its own receiver node. The rear
    /// values are swapped compared with the front: rear left is 1 and rear right is 0.
    /// </summary>
    private const int FrontLeftLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontRightLoopSensorIndex = 2;
    private const int RearLeftLoopSensorIndex = 1;
    private const int RearRightLoopSensorIndex = 0;

    public MowerP3(SendHelper sendHelper) : base(sendHelper)
    {
        // Main and MainInstaller share id 40, and the six magnetic sensors share id 41. Nodes with
        // the same id are told apart only by their name strings.
        MainNode = new MowerNode(40, "Main");
        MowerNode mainInstaller = new(40, "MainInstaller");
        MowerNode bms = new(42, "BMS");
        MowerNode comBoard = new(36, "ComBoard");
        MowerNode motorControl = new(39, "MotorControl");
        MowerNode magneticSensor3DCharger = new(41, "Magnetic3DSensor_Charger");
        MowerNode magneticSensor3DDeck = new(41, "Magnetic3DSensor_Deck");
        MowerNode magneticSensor3DFR = new(41, "Magnetic3DSensor_FR");
        MowerNode magneticSensor3DFL = new(41, "Magnetic3DSensor_FL");
        MowerNode magneticSensor3DRR = new(41, "Magnetic3DSensor_RR");
        MowerNode magneticSensor3DRL = new(41, "Magnetic3DSensor_RL");
        MowerNode loopReceiverCenter = new(43, "LoopReceiver_FC");
        MowerNode loopReceiverFR = new(43, "LoopReceiver_FR");
        MowerNode loopReceiverFL = new(43, "LoopReceiver_FL");
        MowerNode loopReceiverRR = new(43, "LoopReceiver_RR");
        MowerNode loopReceiverRL = new(43, "LoopReceiver_RL");
        MowerNode cuttingMotor1 = new(45, "CuttingMotorG4B_C");
        MowerNode cuttingMotor2 = new(45, "CuttingMotorG4B_L");
        MowerNode cuttingMotor3 = new(45, "CuttingMotorG4B_R");
        MowerNode controlBoard = new(44, "ControlBoardFront");
        MowerNode bluetooth = new(37, "BLEPeripheral");
        // This is a separate instance from controlBoard even though its id and name are the same.
        // The cutting height motor, cutting disk motors and cutting deck are bound to this
        // instance.
        MowerNode controlBoardRear = new(44, "ControlBoardFront");
        MowerNode hmi = new(32, "HMI");
        MowerNode rtk = new(46, "RTKMower");
        MowerNode wheelBrushMotorControl = new(48, "WheelBrushControl");
        List<MowerNode> motorControlA = new()
        {
            motorControl
        };
        List<MowerNode> tiltSensor = new()
        {
            magneticSensor3DFR,
            magneticSensor3DFL,
            magneticSensor3DRR,
            magneticSensor3DRL,
            magneticSensor3DCharger,
            magneticSensor3DDeck
        };
        List<MowerNode> loopReceiver = new()
        {
            loopReceiverFR,
            loopReceiverFL,
            loopReceiverRR,
            loopReceiverRL,
            loopReceiverCenter
        };
        // The list order is right, center, left. It matches the disk motors below: cuttingMotor3
        // gets motorIndex 0, which maps to Right (0) in cuttingDiskPositionP3. cuttingMotor1 gets
        // 1, which maps to Center.
        List<MowerNode> cuttingMotor = new()
        {
            cuttingMotor3,
            cuttingMotor1,
            cuttingMotor2
        };
        // This must stay ahead of every line that reads MowerInfo.GetMowerState. Forming that
        // method group while MowerInfo is still null would throw.
        MowerInfo = new MowerInfoP3(SendHelper, MainNode, mainInstaller, bms, comBoard, motorControlA, tiltSensor,
            loopReceiver, cuttingMotor, hmi, controlBoard, bluetooth, controlBoardRear, rtk, true, ExpireOneSecond);
        // Both battery objects are bound to the same bms node.
        BatteryA = new Battery(SendHelper, bms, true, TimeSpan.FromSeconds(1));
        BatteryB = new Battery(SendHelper, bms, true, TimeSpan.FromSeconds(1));
        Dictionary<HeadlightTheme, int> headlights = new()
        {
            { HeadlightTheme.HeadlightsWhiteAndRed, 0 },
            { HeadlightTheme.HeadlightsSolidOrange, 1 },
            { HeadlightTheme.HeadlightsFlashingOrange, 2 }
        };
        Headlights = new HeadlightsWithTheme(SendHelper, headlights, MainNode);
        Taillights = new Taillights(sendHelper, MainNode, true, Expire200Ms);
        // The collision and lift sensors use only the four corner magnetic sensors. The charger
        // and deck sensors are reached only through the tiltSensor list given to MowerInfo.
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, magneticSensor3DFR, true, Expire200Ms);
        CollisionSensorB = new IndependentCollisionSensor(SendHelper, magneticSensor3DFL, true, Expire200Ms);
        CollisionSensorC = new IndependentCollisionSensor(SendHelper, magneticSensor3DRR, true, Expire200Ms);
        CollisionSensorD = new IndependentCollisionSensor(SendHelper, magneticSensor3DRL, true, Expire200Ms);
        LiftSensorA = new IndependentLiftSensor(SendHelper, magneticSensor3DFR);
        LiftSensorB = new IndependentLiftSensor(SendHelper, magneticSensor3DFL);
        LiftSensorC = new IndependentLiftSensor(SendHelper, magneticSensor3DRR);
        LiftSensorD = new IndependentLiftSensor(SendHelper, magneticSensor3DRL);
        // Loop sensors A to E are front left, front center, front right, rear left and rear right.
        LoopSensorA = new IndependentLoopSensor(SendHelper, loopReceiverFL, FrontLeftLoopSensorIndex, true,
            Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, loopReceiverCenter, FrontCenterLoopSensorIndex, true,
            Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, loopReceiverFR, FrontRightLoopSensorIndex, true,
            Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, loopReceiverRL, RearLeftLoopSensorIndex, true,
            Expire200Ms);
        LoopSensorE = new IndependentLoopSensor(SendHelper, loopReceiverRR, RearRightLoopSensorIndex, true,
            Expire200Ms);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        Keypad = new KeypadP3(MowerInfo.GetMowerState, SendHelper, hmi);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorControl, MainNode, true, true,
            Expire200Ms);
        WheelMotorBrush = new WheelMotorBrush(MowerInfo.GetMowerState, sendHelper,
            wheelBrushMotorControl, true, Expire200Ms);
        Led = new LedP3(SendHelper, hmi);
        Dictionary<UltrasonicSensorPosition, int> ultrasonicSensorsP3 = new()
        {
            { UltrasonicSensorPosition.Right, 0 },
            { UltrasonicSensorPosition.CenterRight, 1 },
            { UltrasonicSensorPosition.CenterLeft, 2 },
            { UltrasonicSensorPosition.Left, 3 }
        };
        // Ultrasonic positions are numbered from the right: Right 0, CenterRight 1, CenterLeft 2,
        // Left 3.
        UltrasonicSensor = new UltrasonicSensor(SendHelper, controlBoard, MainNode, true, Expire200Ms,
            ultrasonicSensorsP3);
        MowerStatus = new MowerStatusP3(SendHelper, MainNode, bms, mainInstaller, true, Expire200Ms);
        CuttingHeightMotor = new CuttingHeightMotorP3(MowerInfo.GetMowerState, SendHelper, controlBoardRear, MainNode,
            true, Expire200Ms, heightMotorMaxHeight: 50);
        Dictionary<CuttingDiskPosition, int> cuttingDiskPositionP3 = new()
        {
            { CuttingDiskPosition.Right, 0 },
            { CuttingDiskPosition.Center, 1 },
            { CuttingDiskPosition.Left, 2 }
        };
        CuttingDiskMotorA = new CuttingDiskMotorV2(MowerInfo.GetMowerState, SendHelper, cuttingMotor3,
                MainNode, controlBoardRear, motorIndex: 0, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain,
            cuttingDiskPositionP3);
        CuttingDiskMotorB = new CuttingDiskMotorV2(MowerInfo.GetMowerState, SendHelper, cuttingMotor1,
                MainNode, controlBoardRear, motorIndex: 1, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain,
            cuttingDiskPositionP3);
        CuttingDiskMotorC = new CuttingDiskMotorV2(MowerInfo.GetMowerState, SendHelper, cuttingMotor2,
            MainNode, controlBoardRear, motorIndex: 2, true, ExpireOneSecond, ImbalancedBladeDetectorGroupMain,
            cuttingDiskPositionP3);
        StopButton = new StopButton(SendHelper, MainNode);
        // motorControl is passed for both node arguments.
        Security = new Security(SendHelper, motorControl, motorControl, MainNode);
        SoundUnit = new SoundUnit(SendHelper, MainNode, true, Expire200Ms);
        ComBoard = new ComBoard(comBoard, SendHelper, true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, rtk, true, Expire200Ms);
        Firmware = new Firmware(SendHelper, MainNode, mainInstaller);
        // The casts succeed because LoopSensorA and LoopSensorD were assigned
        // IndependentLoopSensor instances above. If either assignment is changed to another type,
        // this line throws InvalidCastException. It must also stay after those assignments.
        Settings = new MowerSettings(MainNode, (IndependentLoopSensor)LoopSensorA, (IndependentLoopSensor)LoopSensorD,
            SendHelper);
        BlueTooth = new BlueTooth(bluetooth, SendHelper);
        Display = new Display(SendHelper, hmi);
        FoldingSensor = new FoldingSensor(sendHelper, MainNode, true, Expire200Ms);
        Rtk = new Rtk(MowerInfo.GetMowerState, SendHelper, rtk, MainNode);
        Radio = new Radio(MowerInfo.GetMowerState, SendHelper, rtk);
        CuttingDeck = new CuttingDeck(SendHelper, controlBoardRear);
        ChargingSystem = new ChargingSystem(SendHelper, bms);
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);
    }

    /// <summary>
    /// The command text always names motor 0, whatever node is passed. The result only reports
    /// whether the exec failed and ignores any returned values.
    /// </summary>
    public async Task<bool> PrepareMotorCuttingMotorForIdentification(MowerNode cuttingMotorNode)
    {
        IResponse execResult =
            await SendHelper.ExecFunction("BladeMotorV2.RotationEvalPrepare(motor: 0)", cuttingMotorNode, 0);
        return !execResult.Failed;
    }

    /// <summary>
    /// Returns true only if the evaluation succeeded and either reports state 3 or reports no state
    /// at all.
    /// </summary>
    public async Task<bool> CuttingMotorIsRotating(MowerNode cuttingMotorNode)
    {
        IResponse rotationEval =
            await SendHelper.ExecFunction("BladeMotorV2.RotationEval(motor: 0)", cuttingMotorNode, 0);
        // A failed exec is treated as not rotating.
        if (rotationEval.Failed)
            return false;

        if (rotationEval.TryGetValue("evaluationState", out ResponseValue evaluationState))
        {
            // A state that is not numeric counts as not rotating. For example, "3" returns true,
            // while "2" or "abc" return false.
            if (!int.TryParse(evaluationState.Value, out int value))
                return false;
            return value == 3;
        }
        else
        {
            // By this point Failed is already false, so a response without evaluationState returns
            // true.
            return !rotationEval.Failed;
        }
    }
}
