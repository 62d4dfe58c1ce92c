/*
 * Extension helpers for attribute formats: mapping the Default JSON format to V2, and writing
 * nested dictionaries and lists as YAML text into a StringBuilder. AddAsYaml calls itself for
 * nested values, adding one to indent at each level.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Buffers;
using System.Buffers.Binary;
using NLog;
using Newtonsoft.Json.Converters;
using System.Resources;
using System.Dynamic;

namespace JalveLor.Format
{
    public static class AttributeFormatExtensions
    {
        /// <summary>
        /// Default stands for the current format, V2.
        /// </summary>
        public static AttributeJsonFormat SimplifyFromDefault(this AttributeJsonFormat attributeJsonFormat) =>
            attributeJsonFormat == AttributeJsonFormat.Default ? AttributeJsonFormat.V2 : attributeJsonFormat;

        /// <summary>
        /// Appends a JSON-like value as YAML: maps as "key: value" lines, sequences as "- " items,
        /// nested levels indented by two spaces.
        /// </summary>
        internal static void AddAsYaml(this System.Text.StringBuilder builder, object value, int indent)
        {
            // Each indent level is two spaces, so indent 2 gives four spaces of padding; every
            // line written by this call uses it.
            var padding = new string(' ', indent * 2);
            switch (value)
            {
                // A map writes one line per entry, in the dictionary's own enumeration order.
                // Example: {a: 1, b: [2, {c: 3}]} at indent 0 gives 'a: 1', 'b:', '  - 2', '  -',
                // '    c: 3'.
                case System.Collections.IDictionary map:
                    foreach (System.Collections.DictionaryEntry entry in map)
                    {
                        // A null value is neither map nor list, so it takes the scalar branch;
                        // Convert.ToString turns null into an empty string, giving 'key: '.
                        if (entry.Value is System.Collections.IDictionary or System.Collections.IList)
                        {
                            builder.Append(padding).Append(entry.Key).AppendLine(":");
                            builder.AddAsYaml(entry.Value, indent + 1);
                        }
                        else
                        {
                            // InvariantCulture keeps number text independent of locale, so 1.5 is
                            // always written with a dot.
                            builder.Append(padding).Append(entry.Key).Append(": ").AppendLine(Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                    break;
                // A string is not an IList, so it never enters this branch and is written whole as
                // a scalar.
                case System.Collections.IList list:
                    foreach (var item in list)
                    {
                        if (item is System.Collections.IDictionary or System.Collections.IList)
                        {
                            // A nested item gets a bare '-' line, and its contents go one level
                            // deeper rather than onto the dash line itself.
                            builder.Append(padding).AppendLine("-");
                            builder.AddAsYaml(item, indent + 1);
                        }
                        else
                        {
                            builder.Append(padding).Append("- ").AppendLine(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                    break;
                // A scalar at top level is written as a single padded line with no key or dash.
                default:
                    builder.Append(padding).AppendLine(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
            }
        }
    }
}
