/*
 * Holds named type definitions keyed by Name and resolves a type name to a usable element.
 * Resolution follows each definition's Type field through other definitions until it reaches one
 * whose Type is a built-in simple type. It then returns a clone of that definition rather than the
 * stored entry.
 */
using JalveLor.Exceptions;
using JalveLor.RalretraParser.Json;

namespace JalveLor.RalretraParser
{
    internal class RalretraTypeElementDictionary : RalretraModelItemDictionary<RalretraTypeElement>
    {
        /// <summary>
        /// With tSpeed defined as Type tRaw and tRaw defined as a built-in simple type name,
        /// looking up tSpeed returns a clone of tRaw, the last definition in the chain, whose Name
        /// is tRaw. A name missing at any step throws JalveLorException naming the originally
        /// requested key.
        /// </summary>
        public RalretraTypeElement LookupRalretraType(string keyType)
        {
            RalretraSimpleType ralretraSimpleType = RalretraArgument.StringToRalretraType(keyType);
            // Built-in names need no definitions and give a bare element with only SimpleType set.
            if (ralretraSimpleType != RalretraSimpleType.NotFound)
            {
                return new RalretraTypeElement
                {
                    SimpleType = ralretraSimpleType
                };
            }

            bool endFound = false;

            RalretraTypeElement ralretraType = new RalretraTypeElement
            {
                SimpleType = RalretraSimpleType.NotFound
            };
            string description = string.Empty;
            string currentKeyType = keyType;
            while (!endFound)
            {
                if (!Items.TryGetValue(currentKeyType, out RalretraTypeElement ralretraTypeElement))
                {
                    throw new JalveLorException("type '" + (string.IsNullOrWhiteSpace(keyType) ? "null" : keyType) + "' not found in RALRETRA definition file.");
                }

                ralretraSimpleType = RalretraArgument.StringToRalretraType(ralretraTypeElement.Type);

                if (string.IsNullOrEmpty(description))
                {
                    description = ralretraTypeElement.Description;
                }

                if (ralretraSimpleType != RalretraSimpleType.NotFound)
                {
                    ralretraType = ralretraTypeElement.Clone();
                    endFound = true;
                }
                else
                {
                    currentKeyType = ralretraTypeElement.Type;
                }
            }

            return ralretraType;
        }

        protected override string GetKey(RalretraTypeElement item)
        {
            // Null items give a null key.
            return item?.Name;
        }
    }
}
