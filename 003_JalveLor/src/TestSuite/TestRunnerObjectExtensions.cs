/*
 * Converts arbitrary test values to display text. Numbers and enumerables are wrapped in
 * TestUnquotedString so that FormatAsString later emits them unchanged. Plain strings get single
 * quotes, and collections render recursively as bracketed, comma-separated lists.
 */
using System;
using System.Numerics;
using System.Collections;
using System.Text;

namespace JalveLor.TestSuite;

internal static class TestRunnerObjectExtensions
{
    public static bool TryGetNumber(this object obj, out TestUnquotedString numberAsString)
    {
        // obj must be non-null, since GetType is called on it.
        var type = obj.GetType();
        // BigInteger reports TypeCode.Object, so it is matched by type.
        if (type == typeof(BigInteger) || Type.GetTypeCode(type).IsNumber())
        {
            numberAsString = new TestUnquotedString(obj.ToString(), obj);
            return true;
        }
        numberAsString = null;
        return false;
    }

    public static bool TryGetEnumerable(this object obj, out TestUnquotedString enumerableAsString)
    {
        if (obj is not IEnumerable enumerable)
        {
            enumerableAsString = null;
            return false;
        }
        // A string is also IEnumerable and is formatted as quoted text, e.g. abc becomes 'abc'.
        enumerableAsString = new TestUnquotedString(FormatAsString(enumerable), obj);
        return true;
    }

    public static bool TryChangeType<T>(this object obj, out T convertedValue)
    {
        try
        {
            convertedValue = (T)Convert.ChangeType(obj, typeof(T));
            return true;
        }
        catch (Exception) // NOSONAR
        {
            // Any conversion exception, such as a format or overflow error, yields default and
            // false.
            convertedValue = default;
            return false;
        }
    }

    public static string FormatAsString(this object obj)
    {
        switch (obj)
        {
            case string str:
                return $"'{str}'";

            case TestUnquotedString unquotedStr:
                return unquotedStr.InternalString;

            case IEnumerable enumerable:
                var enumStrBuilder = new StringBuilder();
                enumStrBuilder.Append('[');
                var hasItems = false;
                foreach(var item in enumerable)
                {
                    hasItems = true;
                    // Recursion formats nested items, and a null item becomes <null>.
                    enumStrBuilder.Append(item.FormatAsString());
                    enumStrBuilder.Append(", ");
                }
                if (hasItems)
                {
                    // Trims the trailing separator, so 1 and 2 give [1, 2] and an empty collection
                    // gives [].
                    enumStrBuilder.Remove(enumStrBuilder.Length - 2, 2);
                }
                enumStrBuilder.Append(']');
                return enumStrBuilder.ToString();
            
            default:
                return obj != null ? obj.ToString() : "<null>";
        }
    }
}
