/*
 * Json.NET converter for DateTime. It writes a date token, and it reads a value the reader already
 * parsed as a date, a date string, or a string of Unix milliseconds.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class CustomDateTimeJsonConverter : JsonConverter<DateTime>
    {
        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {

            writer.WriteToken(JsonToken.Date, value);
        }

        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {

            // Supports reading both datetime strings and epoch timestamps in milliseconds to convert to client side time

            switch (reader.Value)
            {
                case DateTime dt:
                    return dt;
                case string s:
                {
                    // Date parsing is tried first, with the current culture, so a numeric string
                    // reaches the millisecond branch only if DateTime.TryParse rejects it.
                    if (DateTime.TryParse(s, out var result))
                        return result;

                    // The milliseconds are read as UTC and converted to the machine's local time.
                    if (long.TryParse(s, out var milliseconds))
                        return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;

                    break;
                }
                // Unquoted numbers, which the reader gives as long, and null tokens end up here,
                // so epoch values must be quoted.
                default:
                    throw new InvalidOperationException("Value from reader was not of type string or DateTime");
            }

            // Reached only for a string that is neither a parseable date nor a whole number.
            throw new InvalidOperationException($"Could not interpret \"{reader.Value}\" as either a datetime string or epoch timestamp");
        }
    }
}
