/*
 * Request body that sends a list of product numbers under the JSON key pncs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud
{
    public class PNCRequestBody
    {
        [JsonProperty("pncs")]
        public List<string> ProductNumbers { get; set; }
    }
}
