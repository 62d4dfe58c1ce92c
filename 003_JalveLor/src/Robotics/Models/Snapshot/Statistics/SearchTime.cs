using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Statistics
{
    /// <summary>
    /// Wraps a single search-time value so it can be listed and mapped on its own.
    /// </summary>
    public class SearchTime
    {
        /// <summary>
        /// Time in seconds to allow the mower to search for the wire
        /// </summary>
        [JsonProperty("searchtime")]
        [G3ResponseValueKey("searchtime", false)]
        public int Time { get; set; }
    }
}
