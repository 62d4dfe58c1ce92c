using System.Text.Json;
using System.Text.Json.Serialization;

namespace Robotics.DemoMower.Models;

/// <summary>
/// A major.minor pair such as a board type; it goes on the wire as one UInt16, major in the high
/// byte, and is written in JSON as the text "major.minor".
/// </summary>
[JsonConverter(typeof(RoboticsVersionJsonConverter))]
public record RoboticsVersion(byte Major, byte Minor) : IRalretraTypeConvertible
{
    public static RoboticsVersion Zero { get; } = new(0, 0);

    public object ConvertToRalretraType() => (ushort)((Major << 8) | Minor);

    public override string ToString() => $"{Major}.{Minor}";
}

internal class RoboticsVersionJsonConverter : JsonConverter<RoboticsVersion>
{
    public override RoboticsVersion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var parts = (reader.GetString() ?? string.Empty).Split('.');
        return new RoboticsVersion(byte.Parse(parts[0]), parts.Length > 1 ? byte.Parse(parts[1]) : (byte)0);
    }

    public override void Write(Utf8JsonWriter writer, RoboticsVersion value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
