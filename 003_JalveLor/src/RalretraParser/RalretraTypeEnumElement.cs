using System;
using NLog;

namespace JalveLor.RalretraParser
{
    public class RalretraTypeEnumElement
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public string Key { get; set; } = string.Empty;
        public object Value { get; set; }
        public string Description { get; set; } = string.Empty;
        
        /// <summary>
        /// A null on either side converts to 0. A ulong above long.MaxValue is retried as UInt64.
        /// If one value is negative and the other is too large for Int64, both conversions fail, an
        /// error is logged and the result is false.
        /// </summary>
        public bool MatchesIntegerValue(object compareValue)
        {
            // Note: we might think its better to compare the integer values
            // with the appropriate givenType (i.e. what SimpleType Value is
            // represented within) based on which Math.Equals(object o1, object o2)
            // works, but rather converting the integer values to Int64/UInt64
            // works just as fine.

            try // first try casting both values to Int64
            {
                return Convert.ToInt64(Value) == Convert.ToInt64(compareValue);
            }
            catch (Exception)
            { // no errors handled here
            }

            try // if that fails, then try casting both to UInt64 values
            {
                return Convert.ToUInt64(Value) == Convert.ToUInt64(compareValue);
            }
            catch (Exception)
            { // no errors handled here
            }

            _logger.Error($"Failed to parse either {nameof(compareValue)}:{compareValue}, or {nameof(Value)}:{Value} to neither Int64 nor UInt64");

            return false;
        }

        /// <summary>
        /// Text beginning with a lowercase "0x" is read as hex, and everything else as decimal.
        /// Sixteen hex digits with the top bit set give a negative Int64; for example,
        /// 0xFFFFFFFFFFFFFFFF gives -1. Key is compared only when the text is not a number, so a
        /// Key that looks numeric can only ever match by value.
        /// </summary>
        public bool MatchesStringValue(string stringValue)
        {
            // if the stringValue represents an integer (in decimal or hexa)
            if (stringValue.StartsWith("0x"))
            {
                // remove the preceding '0x' which do not work for TryParse-methods
                string referenceValue = stringValue.Replace("0x","");

                // try Int64 parsing (in hexa)
                if (Int64.TryParse(referenceValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out Int64 result1))
                {
                    return MatchesIntegerValue(result1);
                }

                // try UInt64 parsing (in hexa)
                if (UInt64.TryParse(referenceValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out UInt64 result2))
                {
                    return MatchesIntegerValue(result2);
                }
            }

            // try Int64 parsing (in decimal)
            if (Int64.TryParse(stringValue, out Int64 result))
            {
                return MatchesIntegerValue(result);
            }

            // try UInt64 parsing (in decimal)
            if (UInt64.TryParse(stringValue, out UInt64 uResult))
            {
                return MatchesIntegerValue(uResult);
            }

            // if it's not an integer, then it should be an enum-element Name
            return String.Equals(this.Key, stringValue, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
