using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Wraps the eco mode flag as an int, so values other than 0 and 1 still deserialize.
    /// </summary>
    public class EcoMode
    {
        /// <summary>
        /// Gets eco mode (0: Disabled, 1: Enabled)
        /// </summary>
        [JsonProperty("ecoMode")]
        [G3ResponseValueKey("ecoMode", false)]
        public int Mode { get; set; }
    }
}
