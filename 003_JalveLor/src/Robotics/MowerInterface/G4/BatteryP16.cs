using System;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// A battery pack behind a BMS board: it is read through the BMS node, not the main node.
    /// </summary>
    public class BatteryP16 : Battery
    {
        public BatteryP16(SendHelper sendHelper, MowerNode mainNode, MowerNode bmsNode, bool cacheEnabled, TimeSpan expiresAfter)
            : base(sendHelper, bmsNode, cacheEnabled, expiresAfter)
        {
        }
    }
}
