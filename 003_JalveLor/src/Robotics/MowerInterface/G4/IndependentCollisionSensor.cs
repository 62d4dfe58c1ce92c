/*
 * Reads the collision state directly from a raw collision port on the given node. The override
 * ignores the Unknown position and the 0 index that are passed to the base CollisionSensor.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using System;
using System.Threading.Tasks;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

public class IndependentCollisionSensor(SendHelper sendHelper,MowerNode mowerNode, bool cacheEnabled, TimeSpan expiresAfter) : CollisionSensor(sendHelper, mowerNode, MagneticSensorPosition.Unknown, 0)
{
    public const string IndependentCollisionMessage = "CollisionRaw.IsCollision(portId: ICOLLISIONSENSORRAWCFG_ID)";
    private const string CollisionValue = "isCollision";

    /// <summary>
    /// Queries the device on every call; the cached flag has no effect here.
    /// </summary>
    public override async Task<bool?> GetIsCollided(bool cached = true)
    {
        return await SendHelper.Get<bool?>(IndependentCollisionMessage, CollisionValue, MowerNode);
    }
}
