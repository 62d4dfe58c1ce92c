using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Comboard
{
    /// <summary>
    /// The password is stored as plain text exactly as received.
    /// </summary>
    public class ComBoardAPNName
    {
        /// <summary>
        /// Gets Access Point Name (APN)
        /// </summary>
        [JsonProperty("APN")]
        [G3ResponseValueKey("APN", false)]
        public string APN { get; set; }
        
        /// <summary>
        /// Gets username
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }
        
        /// <summary>
        /// Gets password
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
