using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Mixes bool and int fields; the two flags arrive as JSON booleans, while the scheme arrives
    /// as a number.
    /// </summary>
    public class HeadlightSettings
    {
        /// <summary>
        /// Gets headlights available
        /// </summary>
        [JsonProperty("available")]
        public bool Available { get; set; }
        
        /// <summary>
        /// Gets Alarm headlight flash (0: Disabled, 1: Enabled)
        /// </summary>
        [JsonProperty("errorIndicationEnabled")]
        public bool ErrorIndicationEnabled { get; set; }

        /// <summary>
        /// Gets scheme (0: Flashing, 1: Lights on)
        /// </summary>
        [JsonProperty("scheme")]
        public int Scheme { get; set; }
    }
}
