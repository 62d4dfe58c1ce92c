/*
 * Json.NET-bound minimum and maximum transport path width in millimetres, read by DeviceModel.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud
{
    public class TransportPathWidthMillimeters
    {
        [JsonProperty(propertyName: "minWidth")]
        public int MinWidth { get; set; }

        [JsonProperty(propertyName: "maxWidth")]
        public int MaxWidth { get; set; }
    }
}
