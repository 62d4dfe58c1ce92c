/*
 * Wraps a model's raw JSON body together with its metadata and version string for
 * System.Text.Json. The constructor rejects a null body or metadata with ArgumentNullException,
 * while version may be null; Version is read-only and set only there.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
    public class UninitializedRalretraModel
    {
        public UninitializedRalretraModel(string version, JsonObject body, RalretraModelMetaData metadata)
        {
            Body = body ?? throw new System.ArgumentNullException(nameof(body), "body cannot be null");
            Metadata = metadata ?? throw new System.ArgumentNullException(nameof(metadata), "metadata cannot be null");
            Version = version;
        }

        [JsonPropertyName("body")]
        public JsonObject Body { get; set; }
        [JsonPropertyName("metadata")]
        public RalretraModelMetaData Metadata { get; set; }
        public string Version { get; }
    }
}
