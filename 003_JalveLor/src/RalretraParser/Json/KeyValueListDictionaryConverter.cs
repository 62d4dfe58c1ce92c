using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// Reads a list of {"key": ..., "value": ...} objects into a dictionary, e.g. a protocol list
    /// [{"key": "msgType", "value": "96"}, {"key": "requestId", "value": 20}]. Values that are numbers
    /// or booleans are kept as their JSON text; a repeated key keeps its last value.
    /// </summary>
    public class KeyValueListDictionaryConverter : JsonConverter<Dictionary<string, string>>
    {
        public override Dictionary<string, string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            var result = new Dictionary<string, string>();
            using var document = JsonDocument.ParseValue(ref reader);
            foreach (var item in document.RootElement.EnumerateArray())
            {
                var key = item.GetProperty("key").GetString();
                result[key] = item.TryGetProperty("value", out var value) ? ValueText(value) : null;
            }

            return result;
        }

        public override void Write(Utf8JsonWriter writer, Dictionary<string, string> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var (key, itemValue) in value)
            {
                writer.WriteStartObject();
                writer.WriteString("key", key);
                writer.WriteString("value", itemValue);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        private static string ValueText(JsonElement value)
        {
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Null => null,
                _ => value.GetRawText()
            };
        }
    }
}
