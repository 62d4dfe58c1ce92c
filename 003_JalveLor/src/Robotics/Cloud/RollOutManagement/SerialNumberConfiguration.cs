/*
 * Holds the serial-number settings of a whitelist group. The extensions fill it only for
 * serial-number groups.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class SerialNumberConfiguration
    {
        public IEnumerable<uint> SerialNumbers { get; set; }

        public IEnumerable<Note> Notes { get; set; }

        public bool ContainsGeneratedSerialNumbers { get; set; }

        public IEnumerable<uint> ManuallyEnteredSerialNumbers { get; set; }
    }
}
