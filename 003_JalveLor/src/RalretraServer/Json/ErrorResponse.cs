/*
 * Error reply sent in place of a normal message response. Its result is fixed to Error, and its
 * optional fields drop out of the JSON when unset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraServer.Json;

public class ErrorResponse : RalretraServerMessageResponse
{
    [property: JsonConverter(typeof(StringEnumConverter))] 
    public override ResponseResult ResponseResult => ResponseResult.Error;

    [JsonProperty("FamilyAndCommand", NullValueHandling = NullValueHandling.Ignore)]
    public string? FamilyAndCommand { get; set; }

    [JsonProperty("LatestExecutionTime", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? LatestExecutionTime { get; set; }

    /// <summary>
    /// Only the exception's Message is kept; FamilyAndCommand and LatestExecutionTime stay null.
    /// </summary>
    public static ErrorResponse FromException(Exception ex)
    {
        return new ErrorResponse()
        {
            Message = ex.Message
        };
    }
}
