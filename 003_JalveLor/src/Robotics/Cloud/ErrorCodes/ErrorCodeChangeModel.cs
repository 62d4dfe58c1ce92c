/*
 * Wraps a list of error-code changes, kept in JSON under "ErrorCodeDiffs".
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

public class ErrorCodeChangeModel
{
    public ErrorCodeChangeModel()
    {
    }

    [JsonProperty("ErrorCodeDiffs")]
    public List<ErrorCodeChange>? ErrorCodeChanges { get; set; }
}
