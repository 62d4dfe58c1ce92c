/*
 * Converts JSON values for DateTime targets. A native DateTime token is returned as it is. For a
 * string, only a leading date of the form year-month-day (with a 2 to 4 digit year) is parsed, so
 * any time part after it is dropped. Every other case reads as null. Writing goes through
 * JToken.FromObject.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalveLor.Statistics.Json
{
    public class DateTimeJsonConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => true;

        /// <summary>
        /// Claims every type, so which types it handles depends on where the converter is attached.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if(objectType == typeof(DateTime))
            {
                if(reader.ValueType == typeof(DateTime))
                {
                    return reader.Value;
                }
                else if(reader.ValueType == typeof(string))
                {
                    // The regex is anchored at the start, so a string whose date is not its first
                    // text gives null.
                    var match = Regex.Match(reader.Value.ToString(), "^([0-9]{2,4}-[0-9]{2}-[0-9]{2})");
                    if(match.Success)
                    {
                        return DateTime.Parse(match.Groups[1].Value);
                    }
                }
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JToken.FromObject(value).WriteTo(writer);
        }
    }
}
