/*
 * JSON bindings for an error-code catalog. ErrorCodeBase holds the list of ErrorCode items along
 * with model links, visure links and product-specific entries. Each ErrorCode carries its numeric
 * code, cause and action texts, two manual references, and the models and accessories it is tied
 * to.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.ErrorCodes
{
    public class ErrorCode
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The creation and modified dates bind to long integers, not to date strings.
        /// </summary>
        [JsonProperty("creationDate")]
        public long CreationDate { get; set; }

        [JsonProperty("modifiedDate")]
        public long ModifiedDate { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("cause")]
        public string Cause { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("operatorsManual")]
        public Publication OperatorsManual { get; set; }

        [JsonProperty("workshopManual")]
        public Publication WorkshopManual { get; set; }

        /// <summary>
        /// Plain integers here, while ErrorCodeBase.Models holds ModelLink objects.
        /// </summary>
        [JsonProperty("models")]
        public List<int> Models { get; set; }

        [JsonProperty("accessories")]
        public List<AccessoryLink> Accessories { get; set; }
    }

    public class ErrorCodeBase
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("publishTime")]
        public int PublishTime { get; set; }

        [JsonProperty("items")]
        public List<ErrorCode> Items { get; set; }

        [JsonProperty("models")]
        public List<ModelLink> Models { get; set; }

        [JsonProperty("visureLinks")]
        public List<VisureLink> VisureLinks { get; set; }

        [JsonProperty("productSpecific")]
        public List<ProductSpecific> ProductSpecificItems { get; set; }
    }
}
