// Stands in for Dahomey.Cbor.ObjectModel of the Dahomey.Cbor package (not served by the registry):
// the CBOR document tree, with only the members this solution calls. Map keys are held as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Dahomey.Cbor;

namespace Dahomey.Cbor.ObjectModel;

public abstract class CborValue
{
    /// <summary>Converts this value to T as the deserializer would.</summary>
    public T Value<T>() => (T)CborMapper.ToObject(this, typeof(T))!;

    /// <summary>The value as JSON text.</summary>
    public override string ToString()
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
            WriteJson(writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    internal abstract void WriteJson(Utf8JsonWriter writer);
}

/// <summary>A CBOR map.</summary>
public class CborObject : CborValue, IEnumerable<KeyValuePair<string, CborValue>>
{
    private readonly Dictionary<string, CborValue> _items = new();

    public int Count => _items.Count;

    public CborValue this[string key]
    {
        get => _items[key];
        set => _items[key] = value;
    }

    public void Add(string key, CborValue value) => _items.Add(key, value);

    public bool Remove(string key) => _items.Remove(key);

    public bool TryGetValue(string key, out CborValue value) => _items.TryGetValue(key, out value!);

    /// <summary>The value under key converted to T, or defaultValue when the key is absent.</summary>
    public T ValueOrDefault<T>(string key, T defaultValue) =>
        _items.TryGetValue(key, out var value) ? value.Value<T>() : defaultValue;

    public IEnumerator<KeyValuePair<string, CborValue>> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        foreach (var (key, value) in _items)
        {
            writer.WritePropertyName(key);
            value.WriteJson(writer);
        }
        writer.WriteEndObject();
    }
}

/// <summary>A CBOR array.</summary>
public class CborArray : CborValue, IEnumerable<CborValue>
{
    private readonly List<CborValue> _items = new();

    public int Count => _items.Count;

    public CborValue this[int index] => _items[index];

    public void Add(CborValue value) => _items.Add(value);

    public IEnumerator<CborValue> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartArray();
        foreach (var value in _items)
            value.WriteJson(writer);
        writer.WriteEndArray();
    }
}

/// <summary>A CBOR scalar: text, bytes, integer, float, boolean or null.</summary>
internal sealed class CborPrimitive : CborValue
{
    public CborPrimitive(object? value)
    {
        Raw = value;
    }

    public object? Raw { get; }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        switch (Raw)
        {
            case null: writer.WriteNullValue(); break;
            case string s: writer.WriteStringValue(s); break;
            case bool b: writer.WriteBooleanValue(b); break;
            case byte[] bytes: writer.WriteBase64StringValue(bytes); break;
            case ulong u: writer.WriteNumberValue(u); break;
            case long l: writer.WriteNumberValue(l); break;
            case double d when double.IsFinite(d): writer.WriteNumberValue(d); break;
            default: writer.WriteStringValue(Convert.ToString(Raw, CultureInfo.InvariantCulture)); break;
        }
    }
}
