/*
 * Converts DateTime values to and from JSON numbers counting milliseconds since the Unix epoch in
 * UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.Cloud
{
    public class MillisecondsEpochConverter : DateTimeConverterBase
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The number is written raw, so fractions survive: a time 1.5 ms past the epoch writes
            // 1.5. DateTime subtraction ignores Kind, so a local time is counted as if it were
            // UTC.
            writer.WriteRawValue(((DateTime)value - _epoch).TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null reads back as null, which suits nullable DateTime targets.
            if (reader.Value == null)
            {
                return null;
            }

            // Integer and fractional number tokens are both accepted, such as 1.5. For example
            // 1000 reads as one second past the epoch.
            return _epoch.AddMilliseconds(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
        }
    }
}
