/*
 * Settable data holder for mower totals, with durations as TimeSpan and collision and
 * charging-cycle counts as uint; it has no logic.
 */
using System;

namespace JalveLor.Robotics.MowerInterface
{
    public class MowerCompleteStatistics
    {
        public TimeSpan TotalRunningTime { get; set; }

        public TimeSpan TotalCuttingTime { get; set; }

        public TimeSpan TotalChargingTime { get; set; }

        public TimeSpan TotalSearchingTime { get; set; }

        public uint NumberOfCollisions { get; set; }

        public uint NumberOfChargingCycles { get; set; }

        public TimeSpan CuttingBladeUsageTime { get; set; }
    }
}
