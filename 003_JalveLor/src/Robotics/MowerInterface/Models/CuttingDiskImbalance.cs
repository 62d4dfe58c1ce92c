using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// Result of a blade imbalance measurement for one cutting disk position.
    /// </summary>
    public class CuttingDiskImbalance
    {
        public CuttingDiskImbalance(CuttingDiskPosition position, BladeMotorBalanced balanced)
        {
            Position = position;
            Balanced = balanced;
        }

        public CuttingDiskPosition Position { get; }

        public BladeMotorBalanced Balanced { get; }
    }
}
