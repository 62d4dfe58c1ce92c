/*
 * Represents the BMS board by passing its mower node and send helper to ComponentBoardBase, adding
 * no behaviour.
 */
using System;

namespace JalveLor.Robotics.MowerInterface.G4.Components
{
    public class BmsComponent : ComponentBoardBase
    {
        public BmsComponent(MowerNode mowerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) :
            base(mowerNode, sendHelper)
        {
        }
    }
}
