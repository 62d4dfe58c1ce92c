using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Wraps the loop period so it maps to its own snapshot key.
    /// </summary>
    public class LoopPeriodTime
    {
        /// <summary>
        /// Gets loop period time [ms]
        /// </summary>
        [JsonProperty("loopPeriodTime")]
        [G3ResponseValueKey("loopPeriodTime", false)]
        public int PeriodTime { get; set; }
    }
}
