/*
 * Holds one document entry as it appears in JSON, mapped by Newtonsoft to camelCase property
 * names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud
{
    public class DocumentModel
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("link")]
        public string? Link { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("publicationType")]
        public string? PublicationType { get; set; }

        [JsonProperty("languages")]
        public IList<string>? Languages { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        /// <summary>
        /// Read through MillisecondsEpochConverter, unlike Date, which uses Newtonsoft's default
        /// DateTime handling.
        /// </summary>
        [JsonProperty("updated")]
        [JsonConverter(typeof(MillisecondsEpochConverter))]
        public DateTime Updated { get; set; }
    }
}
