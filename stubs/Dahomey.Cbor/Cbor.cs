// Stands in for the static Dahomey.Cbor.Cbor serializer of the Dahomey.Cbor package (not served by
// the registry): only the members this solution calls, encoding through System.Formats.Cbor.
// Objects are written as maps of their public properties (key: [CborProperty] name, else the
// property name; [CborIgnore] left out), dictionaries as maps, other sequences as arrays.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.ObjectModel;

namespace Dahomey.Cbor;

public static class Cbor
{
    public static void Serialize<T>(T value, IBufferWriter<byte> buffer)
    {
        buffer.Write(CborMapper.Encode(value));
    }

    public static Task SerializeAsync<T>(T value, Stream stream)
    {
        return stream.WriteAsync(CborMapper.Encode(value)).AsTask();
    }

    public static T Deserialize<T>(ReadOnlySpan<byte> buffer)
    {
        var reader = new CborReader(buffer.ToArray(), CborConformanceMode.Lax);
        return (T)CborMapper.ToObject(CborMapper.Read(reader), typeof(T))!;
    }
}

internal static class CborMapper
{
    public static byte[] Encode(object? value)
    {
        var writer = new CborWriter(CborConformanceMode.Lax);
        Write(writer, value);
        return writer.Encode();
    }

    private static void Write(CborWriter writer, object? value)
    {
        switch (value)
        {
            case null: writer.WriteNull(); return;
            case CborPrimitive p: Write(writer, p.Raw); return;
            case CborObject o:
                writer.WriteStartMap(o.Count);
                foreach (var (key, item) in o)
                {
                    writer.WriteTextString(key);
                    Write(writer, item);
                }
                writer.WriteEndMap();
                return;
            case string s: writer.WriteTextString(s); return;
            case bool b: writer.WriteBoolean(b); return;
            case byte[] bytes: writer.WriteByteString(bytes); return;
            case Enum e: Write(writer, Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()))); return;
            case byte or ushort or uint or ulong: writer.WriteUInt64(Convert.ToUInt64(value)); return;
            case sbyte or short or int or long: writer.WriteInt64(Convert.ToInt64(value)); return;
            case float f: writer.WriteSingle(f); return;
            case double or decimal: writer.WriteDouble(Convert.ToDouble(value)); return;
            case IDictionary dictionary:
                writer.WriteStartMap(dictionary.Count);
                foreach (DictionaryEntry entry in dictionary)
                {
                    Write(writer, entry.Key);
                    Write(writer, entry.Value);
                }
                writer.WriteEndMap();
                return;
            case IEnumerable sequence:
                var items = sequence.Cast<object?>().ToList();
                writer.WriteStartArray(items.Count);
                foreach (var item in items)
                    Write(writer, item);
                writer.WriteEndArray();
                return;
        }

        var properties = Properties(value.GetType());
        writer.WriteStartMap(properties.Count);
        foreach (var (key, property) in properties)
        {
            writer.WriteTextString(key);
            Write(writer, property.GetValue(value));
        }
        writer.WriteEndMap();
    }

    public static CborValue Read(CborReader reader)
    {
        switch (reader.PeekState())
        {
            case CborReaderState.StartMap:
                var map = new CborObject();
                reader.ReadStartMap();
                while (reader.PeekState() != CborReaderState.EndMap)
                {
                    // This stub turns every map key into a string, so the integer key 1 becomes
                    // "1", and it rejects keys that are not scalars. In Dahomey.Cbor, CborObject
                    // keys are CborValue and keep their own type.
                    var key = Read(reader) is CborPrimitive p ? Convert.ToString(p.Raw, CultureInfo.InvariantCulture)! : throw new CborContentException("Map keys must be scalars");
                    map[key] = Read(reader);
                }
                reader.ReadEndMap();
                return map;
            case CborReaderState.StartArray:
                var array = new CborArray();
                reader.ReadStartArray();
                while (reader.PeekState() != CborReaderState.EndArray)
                    array.Add(Read(reader));
                reader.ReadEndArray();
                return array;
            case CborReaderState.Tag:
                reader.ReadTag();
                return Read(reader);
            case CborReaderState.TextString:
            case CborReaderState.StartIndefiniteLengthTextString: return new CborPrimitive(reader.ReadTextString());
            case CborReaderState.ByteString:
            case CborReaderState.StartIndefiniteLengthByteString: return new CborPrimitive(reader.ReadByteString());
            case CborReaderState.UnsignedInteger: return new CborPrimitive(reader.ReadUInt64());
            case CborReaderState.NegativeInteger: return new CborPrimitive(reader.ReadInt64());
            case CborReaderState.Boolean: return new CborPrimitive(reader.ReadBoolean());
            case CborReaderState.HalfPrecisionFloat:
            case CborReaderState.SinglePrecisionFloat:
            case CborReaderState.DoublePrecisionFloat: return new CborPrimitive(reader.ReadDouble());
            case CborReaderState.Null:
                reader.ReadNull();
                return new CborPrimitive(null);
            case CborReaderState.SimpleValue:
                reader.ReadSimpleValue();
                return new CborPrimitive(null);
            default:
                throw new CborContentException($"Unsupported CBOR item: {reader.PeekState()}");
        }
    }

    public static object? ToObject(CborValue value, Type type)
    {
        if (type.IsInstanceOfType(value))
            return value;

        switch (value)
        {
            case CborPrimitive p: return ToScalar(p.Raw, type);
            case CborArray array: return ToCollection(array, type);
        }

        var map = (CborObject)value;
        var dictionaryType = GenericOf(type, typeof(IDictionary<,>));
        if (dictionaryType != null)
        {
            var types = dictionaryType.GetGenericArguments();
            var dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(types) : type)!;
            foreach (var (key, item) in map)
                dictionary.Add(ToScalar(key, types[0])!, ToObject(item, types[1]));
            return dictionary;
        }

        var result = Activator.CreateInstance(type, nonPublic: true)!;
        var properties = Properties(type);
        foreach (var (key, item) in map)
        {
            if (properties.TryGetValue(key, out var property) && property.CanWrite)
                property.SetValue(result, ToObject(item, property.PropertyType));
        }
        return result;
    }

    private static object? ToScalar(object? raw, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (raw == null)
            return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
        if (target.IsInstanceOfType(raw))
            return raw;
        if (target.IsEnum)
            return raw is string name ? Enum.Parse(target, name) : Enum.ToObject(target, Convert.ChangeType(raw, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
        return Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
    }

    private static object ToCollection(CborArray array, Type type)
    {
        if (type.IsArray)
        {
            var elements = Array.CreateInstance(type.GetElementType()!, array.Count);
            for (var i = 0; i < array.Count; i++)
                elements.SetValue(ToObject(array[i], type.GetElementType()!), i);
            return elements;
        }

        var elementType = (GenericOf(type, typeof(IEnumerable<>)) ?? throw new CborContentException($"Cannot read an array as {type}")).GetGenericArguments()[0];
        var list = Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type)!;
        var add = list.GetType().GetMethod("Add", new[] { elementType })!;
        foreach (var item in array)
            add.Invoke(list, new[] { ToObject(item, elementType) });
        return list;
    }

    private static Type? GenericOf(Type type, Type definition)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition() == definition
            ? type
            : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
    }

    private static Dictionary<string, PropertyInfo> Properties(Type type)
    {
        var result = new Dictionary<string, PropertyInfo>();
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.GetIndexParameters().Length > 0 || property.GetMethod == null || property.IsDefined(typeof(CborIgnoreAttribute)))
                continue;
            result.TryAdd(property.GetCustomAttribute<CborPropertyAttribute>()?.PropertyName ?? property.Name, property);
        }
        return result;
    }
}
