/*
 * Json.NET converter for int that accepts int, long or numeric-string tokens and falls back to 0
 * when it cannot read a value.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class CustomIntJsonConverter : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {

            writer.WriteValue(value);
        }

        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            switch (reader.Value)
            {
                case int dt:
                    return dt;
                case long l:
                    // In the default unchecked context, out-of-range values wrap, e.g. 4294967297
                    // becomes 1.
                    return (int)l;
                case string s:
                    return !int.TryParse(s, out var result) ? 0 : result;
            }

            // Null, floating-point and boolean tokens give 0 instead of throwing.
            return 0;
        }
    }
}
