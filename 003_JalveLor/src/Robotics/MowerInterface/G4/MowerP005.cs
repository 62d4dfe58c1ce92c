/*
 * Builds the component set for this model, and almost every component is addressed through the
 * main node. The main board version chooses the BLE wiring. A probe of the lift-sensor command
 * chooses which position the lift sensor reports. Most components take MowerInfo.GetMowerState as
 * a delegate, so they read the Locked flag that MowerInfoP005 adds.
 */
using System;
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP005 : MowerG4
{
    /// <summary>
    /// Both loop sensors read the main node and differ only by this index: front center is 0 and
    /// rear center is 1.
    /// </summary>
    private const int FrontCenterLoopSensorIndex = 0;
    private const int RearCenterLoopSensorIndex = 1;

    public MowerP005(SendHelper sendHelper, Version mainBoardType) : base(sendHelper)
    {
        MowerNode bleNode;
        var wifiBleNode = new MowerNode(51, "WifiBle", null);
        var mainInstallerNode = new MowerNode(40, "MainInstaller", null);
        // Board 20.15 gets a separate BLE peripheral node (37) and no WifiBle component. Any other
        // board uses the combined node (51) for both BlueTooth and WifiBle.
        if (mainBoardType.IsEqualTo(20, 15))
        {
            bleNode = new MowerNode(37, "BLEPeripheral", null);
        }
        else
        {
            bleNode = wifiBleNode;
            WifiBle = new WifiBle(bleNode, SendHelper);
        }

        // Only the main, installer and BLE nodes are passed here; every other node slot is null.
        MowerInfo = new MowerInfoP005(SendHelper, MainNode, mainInstallerNode, null, null, null, null, null, null, null, null, bleNode,
            null, null, true, ExpireOneSecond);
        FrostSensor = new FrostSensor(sendHelper, MainNode);
        Security = new NoTheftSecurity(SendHelper, null, MainNode, MainNode);
        CollisionSensorA = new CollisionSensor(SendHelper, MainNode, MagneticSensorPosition.Unknown, 0);
        // If the main node can run the lift-sensor status command with the Left lifted value among
        // its expected replies, the sensor is placed Left; otherwise it is placed Front.
        LiftSensorA = SendHelper.CanExecuteCommand("LiftSensor.GetSensorStatus()", MainNode, new List<string>
        {
            LiftSensor.GetLiftedValue(MagneticSensorPosition.Left)
        })
            ? new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Left, 0)
            : new LiftSensor(SendHelper, MainNode, MagneticSensorPosition.Front, 0);
        TiltSensorA = new TiltSensor(SendHelper, MainNode);
        // MowerInfo is a MowerInfoP005, so this method group binds to its override and these
        // components see the Locked flag.
        Keypad = new KeypadP005(MowerInfo.GetMowerState, SendHelper);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, SendHelper, MainNode, MainNode, isFront: false, true, Expire500Ms);
        BatteryA = new Battery(SendHelper, MainNode, true, ExpireOneSecond);
        LoopSensorA = new LoopSensor(SendHelper, MainNode, FrontCenterLoopSensorIndex, true, Expire200Ms);
        LoopSensorB = new LoopSensor(SendHelper, MainNode, RearCenterLoopSensorIndex, true, Expire200Ms);
        // Both casts hold because LoopSensorA and LoopSensorB were just created as LoopSensor.
        Settings = new MowerSettings(MainNode, (LoopSensor)LoopSensorA, (LoopSensor)LoopSensorB, sendHelper);
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, SendHelper, MainNode, MainNode, cacheEnabled: true, Expire200Ms, 40);
        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, SendHelper, MainNode, MainNode, cacheEnabled: true, ExpireOneSecond);
        StopButton = new StopButton(SendHelper, MainNode);
        Firmware = new Firmware(SendHelper, MainNode, mainInstallerNode);
        // No BMS node is given to the charging system for this model.
        ChargingSystem = new ChargingSystem(SendHelper, null);
        BlueTooth = new BlueTooth(bleNode, SendHelper);
        MowerStatus = new MowerStatusP005(SendHelper, MainNode, MainNode, mainInstallerNode, cacheEnabled: true, Expire200Ms,
            new OperatingStatisticsP005(MainNode, SendHelper, true, Expire200Ms));
        Fota = new Fota(SendHelper, MainNode, true, Expire500Ms);
    }

    /// <summary>
    /// Only Wifi events are routed. On board 20.15 WifiBle is never assigned, so a Wifi event there
    /// is ignored.
    /// </summary>
    public override void HandleEvent(string family, string command, IResponse e = null)
    {
        switch (family)
        {
            case "Wifi":
                ((IEventComponent)WifiBle)?.HandleEvent(family, command, e);
                break;
        }
    }
}
