using System;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// One charging resistance reading and when it was taken.
    /// </summary>
    public class ChargingResistanceHistoryItem
    {
        public ushort Resistance { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
