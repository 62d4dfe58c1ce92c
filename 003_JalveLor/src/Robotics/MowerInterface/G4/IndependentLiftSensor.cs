/*
 * Reads the lifted state directly from a raw lift port on the given node, and passes Unknown and 0
 * to the base LiftSensor.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using System;
using System.Threading.Tasks;
using static JalveLor.Robotics.MowerInterface.SendHelper;

namespace JalveLor.Robotics.MowerInterface.G4;

public class IndependentLiftSensor(SendHelper sendHelper, MowerNode mowerNode) : LiftSensor(sendHelper, mowerNode, MagneticSensorPosition.Unknown, 0)
{
    private const string LiftSensorIsLiftedMessage = "LiftSensorRaw.IsLifted(portId:ILIFTSENSORRAWCFG_ID)";
    private const string LiftedValue = "isLifted";

    /// <summary>
    /// Queries the device on every call whatever cached is, and returns isLifted from the reply.
    /// </summary>
    public override async Task<bool?> GetIsLifted(bool cached = true)
    {
        return await SendHelper.Get<bool?>(LiftSensorIsLiftedMessage, LiftedValue, MowerNode);
    }
}
