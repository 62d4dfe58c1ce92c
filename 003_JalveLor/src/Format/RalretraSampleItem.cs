/*
 * Creates a sample item from a CBOR object with its timestamp fields, type and optional node
 * index, leaving Value for the caller to set.
 */
using Dahomey.Cbor.ObjectModel;

namespace JalveLor.Format;

public class RalretraSampleItem
{
    public long Timestamp { get; init; }
    public long Milliseconds { get; init; }
    public RalretraSampleType Type { get; init; }
    public int? NodeIndex { get; init; }
    public object? Value { get; set; }

    public static RalretraSampleItem? CreateBaseObject(RalretraSampleType type, CborObject cborObject)
    {
        // "st" and "ms" default to 0 when absent, while a missing "ni" leaves NodeIndex null
        // instead of 0.
        var timestamp = cborObject.ValueOrDefault("st", 0L);
        var milliseconds = cborObject.ValueOrDefault("ms", 0L);
        int? nodeIndex = null;

        if (cborObject.TryGetValue("ni", out var value))
        {
            nodeIndex = value.Value<int>();
        }

        return new RalretraSampleItem
        {
            Type = type,
            Timestamp = timestamp,
            Milliseconds = milliseconds,
            NodeIndex = nodeIndex
        };
    }
}
