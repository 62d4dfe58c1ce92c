using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Kept apart from HeadlightSettings because the snapshot sends the on/off flag under its own
    /// key.
    /// </summary>
    public class HeadlightEnabled
    {
        /// <summary>
        /// Gets headlight (0: Disabled, 1: Enabled)
        /// </summary>
        [JsonProperty("headlight")]
        public int Headlight { get; set; }
    }
}
