/*
 * Extends the error-code base with the ID of its published source document.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

public class ErrorCodeModel : ErrorCodeBase
{
    public ErrorCodeModel()
    {
    }

    [JsonProperty("basedOnPublishedDocument")]
    public string? BasedOnDocumentId { get; set; }
}
