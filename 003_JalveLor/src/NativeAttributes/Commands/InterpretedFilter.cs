/*
 * Turns a slash-separated filter string into numeric NativeAttributes filter ids, where -1 means
 * no filter on that field. One segment is read as a tag name. Two segments are read as family and
 * attribute name, and then as family and attribute-list name. Any other count is logged and leaves
 * every id at -1.
 */
using System;
using System.Linq;
using NLog;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Commands
{
    internal class InterpretedFilter
    {
        public const short FamilyDefaultId = -1;
        public const short AttributeDefaultId = -1;
        public const int ListIndexFilterDefault = -1;
        public const int NoTagsFilter = -1;
        private static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly char[] _delimiters = { '/' };

        public short FamilyId { get; } = FamilyDefaultId;

        public short AttributeId { get; } = AttributeDefaultId;

        public int ListIndexFilter { get; } = ListIndexFilterDefault;

        public int TagsFilter { get; } = NoTagsFilter;

        public InterpretedFilter(RalretraModel model, string filter)
        {
            if (filter == "*") throw new JalveLorInvalidOperationException("InterpretedFilter does not support catch-all filter: \"*\"");
            // RemoveEmptyEntries drops empty segments, so "Fam/Attr/" still counts as two parts,
            // and "" or "/" gives none.
            string[] parts = filter.Split(_delimiters, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
            {
                string name = parts[0].Trim();
                // Matches the tag by its description in the tags parameter of
                // NativeAttributes.Get; an unknown name leaves TagsFilter at -1.
                short? tag = RalretraItemFinder.GetTag(model, "NativeAttributes", "Get", name);
                if (tag != null)
                    TagsFilter = tag.Value;
            }
            else if (parts.Length == 2)
            {
                var familyOrTag = parts[0].Trim();
                var commandOrList = parts[1].Trim();
                RalretraAttribute? attribute = RalretraItemFinder.GetRalretraAttribute(model, familyOrTag, commandOrList);
                if (attribute != null)
                {
                    FamilyId = attribute.Protocol.GetFamilyId();
                    AttributeId = attribute.Protocol.GetAttributeId();
                    // An attribute match wins, so the list lookup below runs only when no
                    // attribute has this name.
                    return;
                }
                RalretraAttributeList? list = model.AttributeLists.FirstOrDefault(al => al.Family == familyOrTag && al.Name == commandOrList);

                if (list != null)
                {
                    // short.Parse throws if the list's FamilyId is not a decimal number.
                    FamilyId = short.Parse(list.Protocol.FamilyId);
                    AttributeId = NativeAttributesGetCommand.GetListId(list);
                }
            }
            else
            {
                _logger.Error($"Failed to parse filter: \"{filter}\"");
            }
        }
    }
}
