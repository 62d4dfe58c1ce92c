using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.GPS
{
    /// <summary>
    /// The position is split into degree, minute and decimal parts, plus hemisphere flags as ints.
    /// Example: a latitude of 57°42.123 N arrives as three integers plus a northSouth code.
    /// </summary>
    public class GeofenceCentralPoint
    {
        /// <summary>
        /// Gets Latitude Degree
        /// </summary>
        [JsonProperty("latitudeDegree")]
        public int LatitudeDegree { get; set; }
        
        /// <summary>
        /// Gets Latitude Minute
        /// </summary>
        [JsonProperty("latitudeMinute")]
        public int LatitudeMinute { get; set; }
        
        /// <summary>
        /// Gets Latitude Decimal
        /// </summary>
        [JsonProperty("latitudeDecimal")]
        public int LatitudeDecimal { get; set; }
        
        /// <summary>
        /// Gets North South
        /// </summary>
        [JsonProperty("northSouth")]
        public int NorthSouth { get; set; }
        
        /// <summary>
        /// Gets Longitude Degree
        /// </summary>
        [JsonProperty("longitudeDegree")]
        public int LongitudeDegree { get; set; }
        
        /// <summary>
        /// Gets Longitude Minute
        /// </summary>
        [JsonProperty("longitudeMinute")]
        public int LongitudeMinute { get; set; }
        
        /// <summary>
        /// Gets Longitude Decimal
        /// </summary>
        [JsonProperty("longitudeDecimal")]
        public int LongitudeDecimal { get; set; }
        
        /// <summary>
        /// Gets East West
        /// </summary>
        [JsonProperty("eastWest")]
        public int EastWest { get; set; }
        
        /// <summary>
        /// Gets Altitude Meter
        /// </summary>
        [JsonProperty("altitudeMeter")]
        public int AltitudeMeter { get; set; }
    }
}
