using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    /// <summary>
    /// Details about a service level (also: warranty, contract, operational lease)
    /// </summary>
    public class ServiceLevelDetails
    {
        /// <summary>
        /// Display texts for the service level product; any may be null.
        /// </summary>
        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productNameShort")]
        public string ProductNameShort { get; set; }

        [JsonProperty("productDescription")]
        public string ProductDescription { get; set; }
    }
}
