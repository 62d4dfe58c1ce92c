/*
 * Records whether a publication applies, with an optional link to its document.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

public class Publication
{
    public Publication()
    {
    }

    [JsonProperty("applicable")]
    public bool Applicable { get; set; }

    [JsonProperty("documentLink")]
    public string? DocumentLink { get; set; }
}
