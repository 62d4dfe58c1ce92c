using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace JalveLor;

public static class Extensions
{
    private static readonly JsonSerializer _serializer = new();
    private const string HexEmptyString = "<Empty>";
    
    public static string ToHexString(this IEnumerable<byte> bytes, int size = 0, string hexFormat = "{0:X2} ")
    {
        if (bytes == null)
        {
            return HexEmptyString;
        }

        byte[] x = bytes.ToArray();

        // A size of 0 means the whole input; a size larger than the input throws
        // IndexOutOfRangeException.
        size = size == 0 ? x.Length : size;

        // Tests show that StringBuilder is able to do it in about one eighth the time of string concatenation with +=
        var hexStringBuilder = new StringBuilder(size * 3);

        for (int i = 0; i < size; i++)
        {
            hexStringBuilder.AppendFormat(hexFormat, x[i]);
        }

        // Removes the trailing space left by the default format, e.g. {0x0A, 0xFF} gives "0A FF".
        return hexStringBuilder.ToString().TrimEnd();
    }

    public static bool IsHex(this char c)
    {
        return c is (>= '0' and <= '9') or (>= 'a' and <= 'f') or (>= 'A' and <= 'F');
    }
    
    /// <summary>
    /// Trys to parse the given hex string to an array of bytes. Can handle stings with or without space characters.
    /// </summary>
    public static bool TryParseHexStringToBytes(this string str, [NotNullWhen(true)] out byte[] bytes)
    {
        // Only spaces are removed; tabs or a "0x" prefix make the input fail the hex check.
        str = str.Replace(" ", "");
        if (str.Length % 2 != 0 || str.Any(c => !IsHex(c)))
        {
            bytes = null;
            return false;
        }
        // Takes every even offset as the start of a two-digit pair, e.g. "0aFF" gives {0x0A,
        // 0xFF}.
        bytes = Enumerable.Range(0, str.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(str.Substring(x, 2), 16)).ToArray();
        return true;
    }

    /// <summary>
    /// Tries to parse the given base64 string to an array of bytes.
    /// </summary>
    public static bool TryParseBase64StringToBytes(this string str, [NotNullWhen(true)] out byte[] bytes)
    {
        try
        {
            bytes = Convert.FromBase64String(str);
            return true;
        }
        catch (FormatException)
        {
            bytes = null;
            return false;
        }
    }

    /// <summary>
    /// Converts the given hex string into an array of bytes. Can handle stings with or without space characters.
    /// This function doesn't check for exception(s) during conversion process, 
    /// like byte value not between range of 0 to 255. 
    /// Instead, use TryParseHexStringToBytes() function to handle exception.
    /// </summary>
    public static byte[] HexStringToBytes(this string str)
    {
        str = str.Replace(" ", "");
        // With no validation, an odd length throws on the last pair and a non-hex character throws
        // FormatException.
        return Enumerable.Range(0, str.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(str.Substring(x, 2), 16)).ToArray();
    }
    
    /// <summary>
    /// Returns true if object is not null and both the minor and major numbers are equal to the two ints provided
    /// </summary>
    public static bool IsEqualTo(this Version version, int major, int minor)
    {
        if (version == null)
        {
            return false;
        }
        // Only major and minor are compared, so 1.2.0 is equal to (1, 2).
        return version.Major == major && version.Minor == minor;
    }

    /// <summary>
    /// Gets the value beginning with fromIndex and ending with endIndex (not inclusive)
    /// </summary>
    public static string SubstringFromTo(this string str, int fromIndex, int toIndex)
    {
        // toIndex is exclusive: "abcdef".SubstringFromTo(1, 4) gives "bcd".
        return str.Substring(fromIndex, toIndex - fromIndex);
    }

    public static void Deconstruct<T1, T2>(this KeyValuePair<T1, T2> tuple, out T1 key, out T2 value)
    {
        key = tuple.Key;
        value = tuple.Value;
    }

    public static string StringJoin(this IEnumerable<string> list, string separator)
    {
        return string.Join(separator, list);
    }

    public static string StringJoin(this IEnumerable<string> list, char separator)
    {
        return string.Join(separator, list);
    }

    public static T DeserializeJsonStream<T>(this Stream stream)
    {
        // Disposing the reader also closes the caller's stream.
        using var sr = new StreamReader(stream);
        using var jsonTextReader = new JsonTextReader(sr);
        return _serializer.Deserialize<T>(jsonTextReader);
    }

    public static bool IsNumber(this TypeCode typeCode)
    {
        // Covers the TypeCode range from SByte through Decimal, which includes Char and excludes
        // Boolean.
        return typeCode is >= TypeCode.SByte and <= TypeCode.Decimal;
    }

    internal static bool TryDeserializeJson<T>(this StringBuilder sb, out T obj)
        where T : class
    {
        try
        {
            obj = JsonConvert.DeserializeObject<T>(sb.ToString());
            return true;
        }
        catch (Exception)
        {
            obj = null;
            return false;
        }
    }

    /// <summary>
    /// Reads all bytes from the given input stream and returns them as an array.
    /// </summary>
    internal static byte[] ReadAllBytes(this Stream inputStream)
    {
        // ToArray copies the whole MemoryStream no matter where its current position is.
        if (inputStream is MemoryStream ms)
        {
            return ms.ToArray();
        }

        using var os = new MemoryStream();
        inputStream.CopyTo(os);
        return os.ToArray();
    }
    
    /// <summary>
    /// Splits a string using a character separator ignoring empty entries
    /// and removing whitespaces around splitted values.
    /// </summary>
    public static string[] SplitTrim(this string str, char separator)
    {
        // For example, " a | | b " gives ["a","b"], and blank input gives an empty array. str
        // must not be null.
        return str.Split(separator, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }
}
