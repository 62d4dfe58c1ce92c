/*
 * Roll-out group matched by exact membership of a mower's serial number in its JSON list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    public class SerialnumberGroup : RollOutGroup
    {
        [JsonProperty("serialNumbers")]
        public List<uint> SerialNumbers { get; set; }
    }
}
