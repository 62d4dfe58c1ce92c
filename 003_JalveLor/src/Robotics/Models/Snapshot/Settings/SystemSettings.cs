/*
 * Forms the root of a snapshot's system settings. It groups the MMI, security, user, loop period,
 * eco mode, frost sensor, cutting height, headlight, geofence, com board and date settings. Each
 * nested object is read from its own key and stays null when that key is absent.
 */
using Newtonsoft.Json;
using JalveLor.Robotics.Models.Snapshot.Comboard;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.MMI;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    public class SystemSettings
    {
        [JsonProperty("mmiSettings")]
        public MmiSettings MmiSettings { get; set; }
        
        [JsonProperty("securitySettings")]
        public SecuritySettings SecuritySettings { get; set; }
        
        [JsonProperty("userSettings")]
        public UserSettings UserSettings { get; set; }
        
        /// <summary>
        /// The outer and inner keys share a name, so the payload looks like
        /// {"loopPeriodTime":{"loopPeriodTime":100}}. The same holds for "ecoMode".
        /// </summary>
        [JsonProperty("loopPeriodTime")]
        public LoopPeriodTime LoopPeriodTime { get; set; }
        
        [JsonProperty("ecoMode")]
        public EcoMode EcoMode { get; set; }
        
        /// <summary>
        /// Nullable, so a missing key (null) is kept apart from a reported false.
        /// </summary>
        [JsonProperty("frostSensor")]
        public bool? FrostSensor { get; set; }
        
        [JsonProperty("cuttingHeight")]
        public CuttingHeight CuttingHeight { get; set; }
        
        /// <summary>
        /// Headlights come from two keys: "headlightEnabled" gives the on/off flag, and
        /// "headlightSettings" gives availability, alarm flash and scheme.
        /// </summary>
        [JsonProperty("headlightEnabled")]
        public HeadlightEnabled HeadlightEnabled { get; set; }
        
        [JsonProperty("geofenceCentralPoint")]
        public GeofenceCentralPoint GeofenceCentralPoint { get; set; }
        
        [JsonProperty("geofenceSensitivity")]
        public GeofenceSensitivity GeofenceSensitivity { get; set; }
        
        [JsonProperty("comBoardSettings")]
        public ComBoardSettings ComBoardSettings { get; set; }
        
        [JsonProperty("comBoardDnsName")]
        public ComBoardDnsName ComBoardDnsName { get; set; }
        
        [JsonProperty("comBoardAPNName")]
        public ComBoardAPNName ComBoardAPNName { get; set; }
        
        [JsonProperty("headlightSettings")]
        public HeadlightSettings HeadlightSettings { get; set; }
        
        /// <summary>
        /// The JSON key is "date", not the property name.
        /// </summary>
        [JsonProperty("date")]
        public DateSettings DateSettings { get; set; }
    }
}
