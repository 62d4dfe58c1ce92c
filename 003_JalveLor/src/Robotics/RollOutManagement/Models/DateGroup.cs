/*
 * Roll-out group whose JSON start and stop values are each scaled by 100000 into a half-open
 * serial-number range during whitelist matching.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    public class DateGroup : RollOutGroup
    {
        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("stop")]
        public int Stop { get; set; }
    }
}
