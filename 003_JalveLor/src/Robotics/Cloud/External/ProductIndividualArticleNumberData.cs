/*
 * Internal JSON binding of an object with two string fields, type and id.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.External
{
    internal class ProductIndividualArticleNumberData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
