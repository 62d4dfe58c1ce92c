/*
 * Answers CollisionRaw status queries from the collision sensors in the mower model. The sensor is
 * chosen by portId when the request reaches the Main node, and by the node's StaticName otherwise.
 * A missing sensor or an unknown command leaves the request unanswered.
 */
using System.Diagnostics.CodeAnalysis;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class CollisionManager : RalretraManagerBase
{
    public CollisionManager(DemoMower demoMower)
        : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "CollisionRaw")
        {
            response = null;
            return false;
        }

        CollisionSensorModel? collisionSensor;
        if (nodeLink.Node.StaticName == NodeName.Main)
        {
            // CollisionRequest is sent to Mainboard even if it should have been sent to separate Collision node
            var id = request.InParameters["portId"].ValueAsUInt8;
            // Picks the first sensor whose Index equals portId. For portId 2, that is the first
            // sensor with Index 2 in the dictionary's value order.
            var collisionSensorModel = _demoMower.MowerModel.CollisionSensors.Values.FirstOrDefault(x => x.Index == id);
            if (collisionSensorModel == null)
            {
                response = null;
                return false;
            }

            collisionSensor = collisionSensorModel;
        }
        else
        {
            if (!_demoMower.MowerModel.CollisionSensors.TryGetValue(nodeLink.Node.StaticName, out collisionSensor))
            {
                response = null;
                return false;
            }
        }

        // Each command copies one flag of the chosen sensor into the named out parameter through
        // MapResponse.
        switch (request.Command)
        {
            case "IsCollision":
                return MapResponse(request, out response, "isCollision", collisionSensor.IsActive);
            case "IsCalibrated":
                return MapResponse(request, out response, "isCalibrated", collisionSensor.IsCalibrated);
            case "isCalibrating":
                return MapResponse(request, out response, "isCalibrating", collisionSensor.IsCalibrating);
        }

        response = null;
        return false;
    }
}
