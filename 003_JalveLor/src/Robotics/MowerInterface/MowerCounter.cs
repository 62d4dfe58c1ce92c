/*
 * Data holder that pairs an unsigned 16-bit count with a DateTime reset time.
 */
using System;

namespace JalveLor.Robotics.MowerInterface
{
    public class MowerCounter
    {
        public ushort Value { get; set; }

        public DateTime ResetTime { get; set; }
    }
}
