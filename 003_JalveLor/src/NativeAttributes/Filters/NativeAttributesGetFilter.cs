/*
 * Parses a filter path into family-or-tag, command, optional list index and optional second
 * command, with the exact string "*" meaning get-all. The public constructor accepts only a
 * numeric index. Construct can also resolve an index given as an enum key of the list's index
 * parameter in the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Exceptions;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Filters
{
    public class NativeAttributesGetFilter : INativeAttributeFilter
    {
        private static readonly string[] _delimiters = { "*", "/" };

        /// <summary>
        /// Takes a path on form $"{familyOrTagName}/{commandName}[1]"
        /// </summary>
        public NativeAttributesGetFilter(string filter)
        {
            IsGetAll = filter == "*";

            // Both '*' and '/' split the string, so "*" yields no parts and leaves FamilyOrTag and
            // Cmd null; the index is the third segment, as in "Fam/List/3".
            string[] parts = filter.Split(_delimiters, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0) FamilyOrTag = parts[0];
            if (parts.Length > 1) Cmd = parts[1];
            // Convert.ToUInt32 throws on a segment that is not an unsigned number.
            if (parts.Length > 2) Index = Convert.ToUInt32(parts[2]);
            // For "Fam/List/2/Attr" this gives FamilyOrTag Fam, Index 2 and Cmd Attr, replacing
            // the list name.
            if (parts.Length == 4) Cmd = parts[3]; // a second Cmd can come after the index
        }

        internal NativeAttributesGetFilter(
            string familyOrTag,
            string command,
            uint? index = null,
            string? secondCommand = null)
        {
            FamilyOrTag = familyOrTag;
            Index = index;
            Cmd = secondCommand ?? command;
        }

        public static NativeAttributesGetFilter GetAllFilter { get; } = new NativeAttributesGetFilter("*");

        public string FamilyOrTag { get; set; }

        public string Cmd { get; set; }

        public uint? Index { get; }

        public bool IsGetAll { get; }

        /// <summary>
        /// True if only family contains, which means GetAll attributes form that family.
        /// </summary>
        public bool IsFamilyOrTagOnly => !String.IsNullOrEmpty(FamilyOrTag) && String.IsNullOrEmpty(Cmd) && !Index.HasValue;

        public override string ToString() =>
            Index == null ? $"{FamilyOrTag}/{Cmd}" : $"{FamilyOrTag}/{Cmd}[{Index}]";

        internal static NativeAttributesGetFilter Construct(string filter, RalretraModel ralretraModel)
        {
            if (filter == "*") return GetAllFilter;
            string[] parts = filter.Split(_delimiters, StringSplitOptions.RemoveEmptyEntries);
            // Input with no non-empty segment, such as "/", has no parts[0] and throws here.
            string filterFamilyOrTag = parts[0];
            string? filterCmd = parts.Length > 1 ? parts[1] : null;
            string? listIndexAsString = parts.Length > 2 ? parts[2] : null;
            string? filterSecondCmd = parts.Length > 3 ? parts[3] : null;
            uint? filterIndex = null;
            if (listIndexAsString != null)
            {
                if (uint.TryParse(listIndexAsString, out uint result))
                {
                    filterIndex = result;
                }
                else
                {
                    // A non-numeric index is an enum key: the list named by the command must exist
                    // and be enum-indexed, and the key's value becomes the index.
                    var list = ralretraModel.LookupAttributeList(filterFamilyOrTag, filterCmd);
                    if (list == null) throw new JalveLorException($"Could not find list called \"{filterFamilyOrTag}/{filterCmd}\"");
                    if (!list.IndexParam.Type.IsEnum) throw new JalveLorException($"List \"{filterFamilyOrTag}/{filterCmd}\" had a non-enum index");
                    var enumElement = list.IndexParam.Type.EnumElements.FirstOrDefault(e => e.Key == listIndexAsString) ??
                                      throw new JalveLorException($"Could not find enum value \"{listIndexAsString}\" under list \"{filterFamilyOrTag}/{filterCmd}\"");
                    filterIndex = (uint)Convert.ChangeType(enumElement.Value, TypeCode.UInt32);
                }
            }
            // Cmd stays null for a family-only path, and a fourth segment replaces it, as in the
            // public constructor.
            return new NativeAttributesGetFilter(filterFamilyOrTag, filterCmd!, filterIndex, filterSecondCmd);
        }
    }

    public class NativeAttributesGetSpecifiedFilter
    {
        /// <summary>
        /// ToList parses every string at once, so a bad filter throws here rather than when the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<NativeAttributesGetFilter> GetItems(IEnumerable<string> filters) =>
            filters.Select(filter => new NativeAttributesGetFilter(filter)).ToList();
    }
}
