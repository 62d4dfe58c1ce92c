using System;
using Newtonsoft.Json;
using JalveLor.Format;

namespace JalveLor.AlleZo.EmbeddedConfig
{
    /// <summary>
    /// Deserialized from the embedded configuration JSON. ArticleNumber is marked Obsolete with
    /// error: true, so any code that uses it fails to compile. The JSON property is still mapped so
    /// that older files still deserialize.
    /// </summary>
    public class EmbeddedConfiguration : JalveLorConfig
    {
        /// <summary>
        /// It seems that this property is no longer included as a key-value pair in the embedded configurations,
        /// so this will be <see langword="null"/> for the newer emb files
        /// </summary>
        [JsonProperty("articleNumber")]
        [Obsolete("This property should not be used, articleNumber is deprecated in new embedded configs", error: true)]
        public string ArticleNumber { get; set; }

        [JsonProperty("deviceGroup", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? DeviceGroup { get; set; }

        [JsonProperty("deviceType")]
        public int DeviceType { get; set; }

        [JsonProperty("serialnumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("nodes")]
        public EmbeddedConfigNode[] Nodes { get; set; }

        [JsonProperty("deviceVariant")]
        public int DeviceVariant { get; set; }

        [JsonProperty("revision")]
        public int Revision { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// LogResponses may be absent from the JSON. Selecting over a null array throws, and the
        /// conversion catches that only in its callers.
        /// </summary>
        [JsonProperty("responses", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LogResponse[] LogResponses { get; set; }
    }

    /// <summary>
    /// ResponseString is expected to be comma-separated: a timestamp followed by one field per
    /// command, each field being hex, "*" or "-".
    /// </summary>
    public class LogResponse
    {
        [JsonProperty("rsp")]
        public string ResponseString { get; set; }
    }
}
