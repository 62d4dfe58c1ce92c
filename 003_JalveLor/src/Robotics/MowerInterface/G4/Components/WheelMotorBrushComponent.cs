/*
 * Wheel motor brush board, exposing only the shared board identity queries for its node.
 */
using System;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class WheelMotorBrushComponent : ComponentBoardBase
{
    public WheelMotorBrushComponent(MowerNode mowerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) :
        base(mowerNode, sendHelper)
    {
    }
}
