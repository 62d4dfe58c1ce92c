using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Meta data about the model
    /// </summary>
    public class RalretraModelMetaData
    {
        /// <summary>
        /// Gets or sets a collection of TIFs names used to generate the model.
        /// </summary>
        [JsonPropertyName("filenames")]
        [JsonProperty("filenames")]
        public string[] FileNames { get; set; } = null!;

        /// <summary>
        /// Gets or sets the checksum for the model.
        /// </summary>
        [JsonPropertyName("checksum")]
        [JsonProperty("checksum")]
        public ModelChecksum Checksum { get; set; } = null!;
    }
}
