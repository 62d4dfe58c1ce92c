/*
 * JSON shape of the pin code service reply: a status message and status code, plus the resulting
 * pin as an integer.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud
{
    public class PinCodeResponseModel
    {
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("pinCode")]
        public int PinCode { get; set; }
    }
}
