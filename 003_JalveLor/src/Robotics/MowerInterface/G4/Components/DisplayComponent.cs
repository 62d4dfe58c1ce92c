/*
 * Component board type whose constructor only hands both arguments to ComponentBoardBase.
 */
namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class DisplayComponent : ComponentBoardBase
{

    public DisplayComponent(MowerNode mowerNode, SendHelper sendHelper) : base(mowerNode, sendHelper)
    {
    }
}
