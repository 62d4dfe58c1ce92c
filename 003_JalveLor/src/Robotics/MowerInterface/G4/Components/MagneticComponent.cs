/*
 * Magnetic board component with no behaviour of its own; everything comes from ComponentBoardBase.
 */
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class MagneticComponent : ComponentBoardBase
{

    /// <summary>
    /// Needs a concrete MowerNode.
    /// </summary>
    public MagneticComponent(MowerNode mowerNode, SendHelper sendHelper) : base(mowerNode, sendHelper)
    {
    }
}
