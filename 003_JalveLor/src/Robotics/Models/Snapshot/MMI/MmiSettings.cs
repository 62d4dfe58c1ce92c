/*
 * Maps the MMI settings: language LCID, message level, user and system MMI options, country, time
 * zone and unit.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.MMI
{
    public class MmiSettings
    {
        /// <summary>
        /// Only LanguageLCID and Unit carry G3ResponseValueKey; the other settings are mapped
        /// through JSON only.
        /// </summary>
        [JsonProperty("language_LCID")]
        [G3ResponseValueKey("language_LCID", false)]
        public int LanguageLCID { get; set; }
        
        [JsonProperty("messageLevel")]
        public int MessageLevel { get; set; }
        
        /// <summary>
        /// A plain int; the class itself gives these option values no further meaning.
        /// </summary>
        [JsonProperty("userMmiOptions")]
        public int UserMmiOptions { get; set; }
        
        [JsonProperty("country")]
        public int Country { get; set; }
        
        [JsonProperty("timeZone")]
        public int TimeZone { get; set; }
        
        [JsonProperty("systemMmiOptions")]
        public int SystemMmiOptions { get; set; }
        
        /// <summary>
        /// Gets unit (0: Metric, 1: English unit)
        /// </summary>
        [JsonProperty("unit")]
        [G3ResponseValueKey("unit", false)]
        public int Unit { get; set; }
    }
}
