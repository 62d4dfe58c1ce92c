using System;
using System.Collections.Generic;
using System.Globalization;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Reads named values out of a mower response.
    /// </summary>
    public static class ResponseExtensions
    {
        /// <summary>
        /// The descriptive or plain value of the key, null when the key is missing.
        /// </summary>
        public static string GetValueOrNull(this IDictionary<string, ResponseValue> dic, string key, bool useDescriptiveValue = true)
        {
            dic.TryGetValue(key, out var value);
            return useDescriptiveValue ? value?.DescriptiveValue : value?.Value;
        }

        /// <summary>
        /// The date of the key's Unix seconds, default(DateTime) when the key is missing or holds no number.
        /// </summary>
        public static DateTime GetDateFromUnixOrDefault(this IDictionary<string, ResponseValue> dic, string key)
        {
            if (!dic.TryGetValue(key, out var value) || value == null) return default;
            if (value.TypedValue is DateTime dateTime) return dateTime;
            return long.TryParse(value.Value, out var seconds) ? DateTimeExtensions.ConvertFromUnixTimeStamp(seconds) : default;
        }

        /// <summary>
        /// The value named valueName as T (see <see cref="TryConvert" />), defaultValue when the value is
        /// missing or cannot be converted.
        /// </summary>
        public static T CastParameter<T>(this IResponse response, string valueName, T defaultValue)
        {
            if (response == null || !response.TryGetValue(valueName, out var value) || value == null) return defaultValue;
            return value.TryConvert(typeof(T), false, out var result) && result != null ? (T)result : defaultValue;
        }

        /// <summary>
        /// The value as the given type: its typed value when it is one, else converted from it (numbers,
        /// bools, enums by name or number, Version, DateTime and TimeSpan from seconds).
        /// </summary>
        internal static bool TryConvert(this ResponseValue value, Type type, bool useDescriptiveValue, out object result)
        {
            result = null;
            var text = useDescriptiveValue ? value.DescriptiveValue : value.Value;
            if (!useDescriptiveValue && value.TypedValue != null && type.IsInstanceOfType(value.TypedValue))
            {
                result = value.TypedValue;
                return true;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            var source = useDescriptiveValue ? text : value.TypedValue ?? text;
            if (source == null || source is "" && target != typeof(string)) return false;
            try
            {
                if (target == typeof(string)) result = text;
                else if (target == typeof(Version)) result = source as Version ?? Version.Parse(text);
                else if (target == typeof(bool) && source is string boolText && long.TryParse(boolText, out var number)) result = number != 0;
                else if (target.IsEnum) result = source is string enumText ? Enum.Parse(target, enumText, true) : Enum.ToObject(target, source);
                else if (target == typeof(DateTime) && source is not string) result = DateTimeExtensions.ConvertFromUnixTimeStamp(Convert.ToInt64(source));
                else if (target == typeof(TimeSpan)) result = TimeSpan.FromSeconds(Convert.ToDouble(source, CultureInfo.InvariantCulture));
                else result = Convert.ChangeType(source, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                return false;
            }
        }
    }
}
