/*
 * Describes a model link for JSON exchange: integer id, group, type and variant numbers, plus
 * optional main-board and step identifiers as strings.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

#pragma warning disable CA2227
public class ModelLink
{
    public ModelLink()
    {
    }

    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("group")]
    public int Group { get; set; }

    [JsonProperty("type")]
    public int Type { get; set; }

    [JsonProperty("variant")]
    public int Variant { get; set; }

    [JsonProperty("mainBoard")]
    public string? MainBoard { get; set; }

    [JsonProperty("stepId")]
    public string? StepId { get; set; }
}
