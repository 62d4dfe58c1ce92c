/*
 * Looks up model definitions for native attributes and filters by family and attribute name, by
 * list name, or by numeric family and attribute ids, and resolves tag names to enum values. Public
 * lookups return a clone of the matched element or attribute. Argument values such as list ids and
 * indexes are written here only into those clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes.Filters;
using JalveLor.NativeAttributes.Models;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Helpers
{
    public static class RalretraItemFinder
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Off by default; when set, GetRalretraAttribute throws if a list-backed attribute is requested
        /// with a list id that does not match its definition.
        /// </summary>
        internal static bool ValidateListIds { get; set; } = false;

        public static RalretraElement? GetItem(
            RalretraModel model,
            NativeAttribute n)
        {
            // Matches the protocol's msgType and subCmd keys against the ids as decimal text; with
            // no match the clone is null and UpdateListIndex does nothing.
            RalretraElement clone = model.Elements.FirstOrDefault(a => a.Protocol?["msgType"] == n.FamilyId.ToString() && a.Protocol?["subCmd"] == n.AttributeId.ToString())?.CloneElement();
            UpdateListIndex(clone?.InParameters, n);
            return clone;
        }

        public static RalretraAttribute? GetRalretraAttributeViaList(
            RalretraModel model,
            INativeAttributeFilter filter)
        {
            return GetAttributeViaList(model, filter.FamilyOrTag, filter.Cmd)?.CloneElement();
        }

        public static RalretraAttribute? GetRalretraAttribute(
            RalretraModel model,
            INativeAttributeFilter filter)
        {
            return GetRalretraAttribute(model, filter.FamilyOrTag, filter.Cmd)?.CloneElement();
        }

        public static RalretraAttribute? GetRalretraAttribute(
            RalretraModel model,
            NativeAttribute nativeAttribute, bool fallbackBasedOnRalretraElement = false)
        {
            // Ids are compared as decimal strings, so the protocol must hold them without leading
            // zeros or other formatting to match.
            RalretraAttribute? matchingAttribute = model.Attributes.FirstOrDefault<RalretraAttribute>(x => x.Protocol.FamilyId == nativeAttribute.FamilyId.ToString() && x.Protocol.AttributeId == nativeAttribute.AttributeId.ToString());
            if (matchingAttribute == null & fallbackBasedOnRalretraElement)
            {
                // Fallback: find the element with these ids, then the attribute whose Get names
                // that element's family and command.
                RalretraElement? ralretraElement = model.Elements.FirstOrDefault<RalretraElement>(e => e.Protocol?["msgType"] == nativeAttribute.FamilyId.ToString() && e.Protocol?["subCmd"] == nativeAttribute.AttributeId.ToString());
                if (ralretraElement != null) matchingAttribute = model.Attributes.FirstOrDefault<RalretraAttribute>(a => a.Get == ralretraElement.FamilyAndCommand);
            }
            RalretraAttribute? ralretraAttribute = matchingAttribute != null ? matchingAttribute.CloneElement() : null;
            if (ralretraAttribute != null)
            {
                if (ValidateListIds && ralretraAttribute.List != null)
                {
                    ushort expectedFamilyId = ushort.Parse(ralretraAttribute.List.Protocol.FamilyId);
                    ushort expectedListId = ushort.Parse(ralretraAttribute.List.Protocol.ListId);
                    uint? listId = nativeAttribute.ListId;
                    // ListId packs the family in the high 16 bits and the list in the low 16, so
                    // 0x00050003 means family 5, list 3. A missing ListId gives nulls that never
                    // equal the expected ids, so it throws.
                    ushort? actualFamilyId = listId.HasValue ? (ushort)(listId.Value >> 16) : null;
                    ushort? actualListId = listId.HasValue ? (ushort)(listId.Value & ushort.MaxValue) : null;
                    if (expectedFamilyId != actualFamilyId || expectedListId != actualListId)
                        throw new JalveLorException($"Expected NativeAttribute to have list id {expectedFamilyId}.{expectedListId} but was {actualFamilyId}.{actualListId}");
                }
                if (nativeAttribute.Index.HasValue)
                {
                    RalretraArgument indexParameter = ralretraAttribute.IndexParameter;
                    // The index goes into the clone's index parameter, not the model's.
                    indexParameter.Value = nativeAttribute.Index.Value;
                }
            }
            return ralretraAttribute;
        }

        public static short? GetTag(RalretraModel model, string family, string command, string tagsFilter)
        {
            // Looks in the "tags" parameter of the named element and matches the enum entry by its
            // description; an unknown element or name gives null.
            RalretraTypeEnumElement? ralretraTypeEnumElement = GetInParameterType(model, family, command, "tags")?.EnumElements.FirstOrDefault(x => x.Description == tagsFilter);
            if (ralretraTypeEnumElement != null)
            {
                try
                {
                    // Convert.ToInt16 throws when the value is outside short range; that is logged
                    // and null is returned.
                    return Convert.ToInt16(ralretraTypeEnumElement.Value);
                }
                catch (Exception ex)
                {
                    _logger.Error($"NativeAttributes: RALRETRA Enum value {ralretraTypeEnumElement.Value} was not convertible to int16, this is unexpected for NativeAttributes");
                    _logger.Error(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Yields the distinct family ids of every attribute in the named family whose protocol is
        /// valid; the query is evaluated lazily by the caller.
        /// </summary>
        internal static IEnumerable<short> GetFamilyIds(RalretraModel model, NativeAttributesGetFilter nativeFilter) =>
            model.Attributes.Where(a => a.Family == nativeFilter.FamilyOrTag && a.Protocol.IsValid)
                 .Select(a => a.Protocol.GetFamilyId()).Distinct();

        #region private
        internal static RalretraAttribute? GetRalretraAttribute(
            RalretraModel model,
            string family,
            string cmd)
        {
            // With an empty command, the first attribute of the family that has a FamilyId is
            // returned, which serves family-only filters. This overload returns the model's own
            // attribute, not a clone.
            return !string.IsNullOrEmpty(cmd) ? model.Attributes.FirstOrDefault<RalretraAttribute>(a => a.Family == family && a.Name == cmd) : model.Attributes.FirstOrDefault<RalretraAttribute>(a => a.Family == family && !string.IsNullOrEmpty(a.Protocol.FamilyId));
        }

        private static RalretraTypeElement? GetInParameterType(
            RalretraModel model,
            string family,
            string command,
            string inParameterName)
        {
            return model.Elements.FirstOrDefault(x => x.Family == family && x.Command == command)?.InParameters[inParameterName].Type;
        }

        private static RalretraAttribute? GetAttributeViaList(
            RalretraModel model,
            string family,
            string list)
        {
            return model.Attributes.FirstOrDefault(a => a.Family == family && a.List?.Name == list);
        }

        /// <summary>
        /// Writes the list id into one parameter only: the first with a range dictionary, else the
        /// first with a sizeQuery range, else the one keyed "index". Nothing is written when there
        /// is no ListId.
        /// </summary>
        private static void UpdateListIndex(Dictionary<string, RalretraArgument>? parameters, NativeAttribute n)
        {
            if (!n.ListId.HasValue || parameters == null)
                return;
            foreach (KeyValuePair<string, RalretraArgument> keyValuePair in parameters.Where(pair => pair.Value.Type.Range?.Dictionary != null))
            {
                keyValuePair.Value.Value = n.ListId.Value;
                return;
            }
            foreach (KeyValuePair<string, RalretraArgument> keyValuePair in parameters.Where(pair => pair.Value.Type.Range?.Type == "sizeQuery"))
            {
                keyValuePair.Value.Value = n.ListId.Value;
                return;
            }
            foreach (KeyValuePair<string, RalretraArgument> keyValuePair in parameters.Where(pair => pair.Key == "index"))
            {
                keyValuePair.Value.Value = n.ListId.Value;
                break;
            }
        }
        #endregion
    }
}
