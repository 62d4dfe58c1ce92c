/*
 * Internal component board that adds no members to ComponentBoardBase.
 */
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

internal class GenericNodeComponentInfo : ComponentBoardBase
{

    /// <summary>
    /// Takes the IMowerNode interface rather than a concrete MowerNode.
    /// </summary>
    public GenericNodeComponentInfo(IMowerNode mowerNode, SendHelper sendHelper) : base(mowerNode, sendHelper)
    {
    }
}
