/*
 * Maps the user settings index and the user settings in use, both plain integers.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    public class UserSettings
    {
        [JsonProperty("userSettingsIndex")]
        public int UserSettingsIndex { get; set; }
        
        [JsonProperty("userSettingsInUse")]
        public int UserSettingsInUse { get; set; }
    }
}
