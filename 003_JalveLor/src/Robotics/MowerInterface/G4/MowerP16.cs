/*
 * Builds the component set for this model around one motor control node. That node drives the
 * wheels, the cutting height, the single center disc and security. MowerInfoP16 supplies the state
 * delegate, so components given GetMowerState see its Locked flag. BLE goes through a separate
 * peripheral node, and no WifiBle component or event routing is set up here.
 */
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP16 : MowerG4
{
    /// <summary>
    /// The front indices run right to left on the front receiver (right is 0, left is 2), the
    /// reverse of the order in MowerP14 and MowerP17.
    /// </summary>
    private const int FrontRightLoopSensorIndex = 0;
    private const int FrontCenterLoopSensorIndex = 1;
    private const int FrontLeftLoopSensorIndex = 2;
    private const int RearCenterLoopSensorIndex = 0;

    public MowerP16(SendHelper sendHelper) : base(sendHelper)
    {
        var bmsNode = new MowerNode(42, "BMS", null);
        var mainInstallerNode = new MowerNode(40, "MainInstaller", null);
        var comboardNode = new MowerNode(36, "ComBoard", null);
        var motorControlNode = new MowerNode(39, "MotorControl", null);
        // Both loop receivers share address 43 and differ only by name.
        var frontLoopNode = new MowerNode(43, "LoopReceiver_F", null);
        var rearLoopNode = new MowerNode(43, "LoopReceiver_R", null);
        var loopSensorNodes = new List<MowerNode>
        {
            frontLoopNode,
            rearLoopNode
        };
        // BLE uses the separate peripheral node (37) here rather than the combined Wi-Fi/BLE node.
        var bleNode = new MowerNode(37, "BLEPeripheral", null);
        var hmiNode = new MowerNode(32, "HMI", null);

        // The motor control node is the only entry in the motor list; the magnetic and cutting
        // disc node lists are empty.
        MowerInfo = new MowerInfoP16(SendHelper, MainNode, mainInstallerNode, bmsNode, comboardNode,
            new List<MowerNode>
            {
                motorControlNode
            },
            new List<MowerNode>(), loopSensorNodes, new List<MowerNode>(), null, null, bleNode, null, null, true, ExpireOneSecond);
        FrostSensor = new FrostSensor(sendHelper, MainNode);

        // Security reads through the motor control node as well as the main node.
        Security = new Security(SendHelper, null, motorControlNode, MainNode);
        LiftSensorA = new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Front, 0);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, isFront: false, true, Expire500Ms);
        // LoopSensorA is the front-left channel, index 2. Settings receives it together with the
        // rear sensor D.
        LoopSensorA = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontLeftLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorC = new IndependentLoopSensor(SendHelper, frontLoopNode, FrontRightLoopSensorIndex, true, Expire200Ms);
        LoopSensorD = new IndependentLoopSensor(SendHelper, rearLoopNode, RearCenterLoopSensorIndex, true, Expire200Ms);
        Settings = new MowerSettings(MainNode, (IndependentLoopSensor)LoopSensorA, (IndependentLoopSensor)LoopSensorD, SendHelper);
        Headlights = new Headlights(SendHelper, MainNode);
        // Both battery objects use the same BMS node and the same cache settings.
        BatteryA = new BatteryP16(SendHelper, MainNode, bmsNode, true, ExpireOneSecond);
        BatteryB = new BatteryP16(SendHelper, MainNode, bmsNode, true, ExpireOneSecond);
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, cacheEnabled: true, Expire200Ms, 30);
        // Motor 0 is mapped to the Center position and no motor B is created, so the group has a
        // single disc.
        var motorsForCuttingDisc = new Dictionary<CuttingDiskPosition, int>
        {
            {
                CuttingDiskPosition.Center,
                0
            }
        };
        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, motorControlNode, MainNode, cacheEnabled: true, ExpireOneSecond,
            ImbalancedBladeDetectorGroupMain, motorsForCuttingDisc);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        MowerStatus = new MowerStatusP16(SendHelper, MainNode, bmsNode, mainInstallerNode, cacheEnabled: true, Expire200Ms);
        ComBoard = new ComBoard(comboardNode, SendHelper, cacheEnabled: true, Expire200Ms);
        Gps = new Gps(MowerInfo.GetMowerState, SendHelper, MainNode, comboardNode, cacheEnabled: true, Expire200Ms);
        SoundUnit = new SoundUnit(SendHelper, MainNode, cacheEnabled: true, Expire200Ms);
        StopButton = new StopButton(SendHelper, MainNode);
        Firmware = new Firmware(SendHelper, MainNode, mainInstallerNode);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        Keypad = new KeypadP16(MowerInfo.GetMowerState, SendHelper, true, Expire200Ms);
        // The display reads through the HMI node (32) as well as the main node.
        Display = new DisplayG3Based(MowerInfo.GetMowerState, SendHelper, MainNode, hmiNode);
        ChargingSystem = new ChargingSystem(SendHelper, bmsNode);
        Fota = new Fota(SendHelper, MainNode, cacheEnabled: true, Expire500Ms);
    }
}
