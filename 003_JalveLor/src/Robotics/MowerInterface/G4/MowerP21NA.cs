/*
 * Variant of MowerP21 whose base constructor first builds the full component set. This constructor
 * then replaces MowerInfo and the front lift and collision sensors, and adds a rear collision
 * sensor, using separate front and rear magnetic nodes that share id 41. Components not reassigned
 * here, including the motors and loop sensors, keep the nodes and the MowerInfo delegates created
 * in the base constructor.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerP21NA : MowerP21
{
    public MowerP21NA(SendHelper sendHelper) : base(sendHelper)
    {
        var batteryNode = new MowerNode(42, "BMS");
        var mainNode = new MowerNode(40, "MainInstaller");
        var comBoardNode = new MowerNode(36, "ComBoard");
        var motorNode = new MowerNode(39, "MotorControl");
        var loopFrontNode = new MowerNode(43, "LoopReceiver_F");
        var loopRearNode = new MowerNode(43, "LoopReceiver_R");
        var bleNode = new MowerNode(51, "WifiBle");
        var gpioNode = new MowerNode(50, "AccessoryHub");
        List<MowerNode> loopNodes = [loopFrontNode, loopRearNode];
        var radarNode = new MowerNode(52, "Radar");
        var rtkMowerNode = new MowerNode(46, "RTKMower");
        var frontLiftSwitchMagSensorNode = new MowerNode(41, "Magnetic3DSensor_F");
        var rearLiftSwitchMagSensorNode = new MowerNode(41, "Magnetic3DSensor_R");

        // MOWER INFO
        MowerInfo = new MowerInfo(SendHelper, MainNode, mainNode, batteryNode, comBoardNode, [motorNode],
            [frontLiftSwitchMagSensorNode, rearLiftSwitchMagSensorNode], loopNodes, [], null, null, bleNode, null, rtkMowerNode, gpioNode, radarNode,
            null, true, ExpireOneSecond);

        // SENSORS
        LiftSensorA = new IndependentLiftSensor(SendHelper, frontLiftSwitchMagSensorNode);
        // The lift sensor and collision sensor A share the front magnetic node, and B is new to
        // this variant. MowerInfo here also drops the vision node.
        CollisionSensorA = new IndependentCollisionSensor(SendHelper, frontLiftSwitchMagSensorNode, true, Expire200Ms);
        CollisionSensorB = new IndependentCollisionSensor(SendHelper, rearLiftSwitchMagSensorNode, true, Expire200Ms);
    }
}
