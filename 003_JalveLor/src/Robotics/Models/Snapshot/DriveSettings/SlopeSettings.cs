/*
 * Holds the slope enable flag from the "slopeEnable" key.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class SlopeSettings
    {
        [JsonProperty("slopeEnable")]
        public int SlopeEnable { get; set; }
    }
}
