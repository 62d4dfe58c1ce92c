/*
 * Carries one error-code change record to and from JSON: the published document and error code it
 * touches, the operation, the changed attribute with its old and new values, and a timestamp.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

#pragma warning disable CA2227
public class ErrorCodeChange
{
    public ErrorCodeChange()
    {
    }

    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("publishedDocumentId")]
    public string? PublishedDocumentId { get; set; }

    [JsonProperty("errorCodeId")]
    public string? ErrorCodeId { get; set; }

    [JsonProperty("changeDate")]
    public long ChangeDate { get; set; }

    [JsonProperty("operation")]
    public string? Operation { get; set; }

    [JsonProperty("attribute")]
    public string? Attribute { get; set; }

    [JsonProperty("changedFrom")]
    public string? ChangedFrom { get; set; }

    [JsonProperty("changedTo")]
    public string? ChangedTo { get; set; }

    /// <summary>
    /// The JSON key "item" maps to the changed error code itself.
    /// </summary>
    [JsonProperty("item")]
    public ErrorCode? ErrorCode { get; set; }
}
