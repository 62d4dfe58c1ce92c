/*
 * Defines a component board type that adds nothing beyond its constructor, inheriting all behavior
 * from ComponentBoardBase.
 */
using NLog;
using JalveLor.Robotics.MowerInterface.G4;

namespace JalveLor.Robotics.MowerInterface.G4.Components
{
    public class AccessoryHubComponent : ComponentBoardBase
    {
        /// <summary>
        /// Forwards both arguments unchanged to the base constructor.
        /// </summary>
        public AccessoryHubComponent(MowerNode mowerNode, SendHelper sendHelper)
            : base(mowerNode, sendHelper) { }
    }
}
