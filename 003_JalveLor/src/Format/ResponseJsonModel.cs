/*
 * JSON shape of a response; ResponseResult is serialized as the enum member name, such as Ok,
 * rather than as a number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Format;

internal class ResponseJsonModel
{
    [JsonConverter(typeof(StringEnumConverter))]
    public RalretraParser.ResponseResult ResponseResult { get; set; }
    public Dictionary<string, object> Parameters { get; set; }
    public string Message { get; set; }
}
