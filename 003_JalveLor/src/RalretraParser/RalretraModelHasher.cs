/*
 * Hashes element protocol nodes by folding each key and value into a running value that starts at
 * 17 and is multiplied by 23 before each addition.
 */
using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
    internal static class RalretraModelHasher
    {
        private const int StartValue = 17;
        private const int Factor = 23;

        internal static int HashProtocolNode(IDictionary<string, string> protocolDictionary)
        {
            var hash = StartValue;
            foreach (var (key, valueStr) in protocolDictionary)
            {
                hash = hash * Factor + key.GetHashCode();
                // Numeric values are hashed as integers, so "0x10" and "16" contribute the same
                // value.
                if (valueStr.TryParseHexOrInt(out var intValue))
                {
                    hash = hash * Factor + intValue.GetHashCode();
                }
                else
                {
                    var hashedValue = valueStr?.GetHashCode() ?? 0;
                    hash = hash * Factor + hashedValue;
                }
            }

            return hash;
        }

        /// <summary>
        /// Equals the dictionary overload only for a protocol that yields exactly these two nodes,
        /// in this order.
        /// </summary>
        internal static int HashProtocolNode(string protocolProp1, int value1, string protocolProp2, int value2)
        {
            return (((StartValue * Factor + protocolProp1.GetHashCode()) * Factor + value1.GetHashCode()) *
                    Factor + protocolProp2.GetHashCode()) * Factor + value2.GetHashCode();
        }
    }
}
