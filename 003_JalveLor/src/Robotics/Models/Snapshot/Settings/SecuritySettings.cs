using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Units differ per field: minutes, seconds and milliseconds. Convert before comparing them.
    /// </summary>
    public class SecuritySettings
    {
        /// <summary>
        /// Gets time in minutes from interpreting that the mower is stolen until the mower is completely blocked
        /// </summary>
        [JsonProperty("blockTime")]
        public int BlockTime { get; set; }
        
        /// <summary>
        /// Gets time in seconds for repeated alarm when stolen
        /// </summary>
        [JsonProperty("alarmTime")]
        public int AlarmTime { get; set; }

        /// <summary>
        /// Gets time in ms for a time lock interval of security lock
        /// </summary>
        [JsonProperty("timeLockInterval")]
        public int TimeLockInterval { get; set; }
        
        /// <summary>
        /// Gets bitmask for indication of active security functions (0: Basic theft, 1: GPS out of range, 2: Input/Output fence)
        /// </summary>
        [JsonProperty("securityFunctions")]
        public int SecurityFunctions { get; set; }
    }
}
