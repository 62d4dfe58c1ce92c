/*
 * Builds the text of NativeAttributes get commands and their GetNext follow-ups from a filter
 * resolved against the model. The filter constructor first applies any tag and stops at a get-all
 * filter. It then resolves family and attribute by attribute name, and failing that by
 * attribute-list name, in which case the attribute filter carries the signed list id. GetExt is
 * emitted unless the model lacks it, and -1 in any filter field means no filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.NativeAttributes.Filters;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Commands
{
    internal class NativeAttributesGetCommand : INativeAttributesCommand
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Leaves every filter at -1, which is the get-all request that CreateGetAllCommand
        /// returns.
        /// </summary>
        public NativeAttributesGetCommand(RalretraModel model, uint transactionId)
        {
            // Fallback is if we don't have the NativeAttributes.GetExt command
            if (model.Elements.All(el => el.FamilyAndCommand != "NativeAttributes.GetExt")) UseFallbackCommand = true;

            TransactionId = transactionId;
            IsValidCmd = true;
        }

        public short FamilyIdFilter { get; set; } = InterpretedFilter.FamilyDefaultId;

        public short AttributeIdFilter { get; set; } = InterpretedFilter.AttributeDefaultId;

        public int ListIndexFilter { get; set; } = InterpretedFilter.ListIndexFilterDefault;

        public int Tags { get; set; } = InterpretedFilter.NoTagsFilter;

        /// <summary>
        /// Fixed at construction from the model; when set, the plain Get form is emitted, which has
        /// no includeRaw argument.
        /// </summary>
        bool UseFallbackCommand { get; set; }

        public NativeAttributesGetCommand(
            RalretraModel model,
            NativeAttributesGetFilter nativeFilter,
            uint transactionId,
            int? tag) : this(model, transactionId)
        {
            // The tag is applied before the get-all check, so "*" with a tag still filters by that
            // tag.
            if (tag.HasValue) Tags = tag.Value;
            if (nativeFilter.IsGetAll) return;
            RalretraAttribute? attribute = RalretraItemFinder.GetRalretraAttribute(model, nativeFilter);
            if (attribute != null)
            {
                FamilyIdFilter = Convert.ToInt16(attribute.Protocol.FamilyId);
                // A family-only filter has an empty Cmd, so the attribute filter stays -1 and the
                // whole family is requested.
                AttributeIdFilter = string.IsNullOrEmpty(nativeFilter.Cmd) ? AttributeIdFilter : Convert.ToInt16(attribute.Protocol.AttributeId);
                ListIndexFilter = nativeFilter.Index.HasValue ? (int)nativeFilter.Index.Value : ListIndexFilter;
            }
            else
            {
                // The second try treats Cmd as a list name; the attribute filter then holds the
                // list id in the signed form from GetListId.
                attribute = RalretraItemFinder.GetRalretraAttributeViaList(model, nativeFilter);
                if (attribute != null)
                {
                    FamilyIdFilter = Convert.ToInt16(attribute.Protocol.FamilyId);
                    AttributeIdFilter = GetListId(attribute.List);
                    ListIndexFilter = nativeFilter.Index.HasValue ? (int)nativeFilter.Index.Value : ListIndexFilter;
                }
                else
                {
                    // With a tag the command stays valid even when the path resolves to nothing,
                    // and it asks by tag alone.
                    if (tag == null)
                    {
                        IsValidCmd = false;
                        _logger.Warn("NativeAttributesGetCommand() invalid filter");
                    }
                }
            }
        }

        public NativeAttributesGetCommand(
            RalretraModel model,
            string filter,
            uint transactionId,
            int? tag)
            : this(model, new NativeAttributesGetFilter(filter), transactionId, tag)
        { }

        public uint TransactionId { get; set; }

        public bool IsValidCmd { get; set; }

        /// <summary>
        /// Only read by the GetExt form; the constructors here leave it false.
        /// </summary>
        public bool IncludeRaw { get; set; }

        public static NativeAttributesGetCommand CreateGetAllCommand(RalretraModel loadedModel, uint transactionId) =>
            new NativeAttributesGetCommand(loadedModel, transactionId);

        public string GetCommandAsString()
        {
            return UseFallbackCommand ?
                $"NativeAttributes.Get(familyIdFilter: {FamilyIdFilter}, attributeIdFilter: {AttributeIdFilter}, listIndexFilter: {ListIndexFilter}, tags: {Tags}, transactionId: {TransactionId})" :
                $"NativeAttributes.GetExt(familyIdFilter: {FamilyIdFilter}, attributeIdFilter: {AttributeIdFilter}, listIndexFilter: {ListIndexFilter}, tags: {Tags}, includeRaw: {(IncludeRaw ? 1 : 0)}, transactionId: {TransactionId})";
        }

        public string GetNextCommandAsString()
        {
            return $"NativeAttributes.GetNext(transactionId: {TransactionId})";
        }

        /// <summary>
        /// Keeps only filters that differ from -1, in family, attribute, list-index order; for
        /// example, family 5 with the rest at -1 gives [5].
        /// </summary>
        public List<uint> AsGetSpecifiedFormat()
        {
            var list = new List<uint>();
            if (FamilyIdFilter != InterpretedFilter.FamilyDefaultId) list.Add((uint)FamilyIdFilter);
            if (AttributeIdFilter != InterpretedFilter.AttributeDefaultId) list.Add((uint)AttributeIdFilter);
            if (ListIndexFilter != InterpretedFilter.ListIndexFilterDefault) list.Add((uint)ListIndexFilter);
            return list;
        }

        public override string ToString() =>
            $"fId:{FamilyIdFilter}, aId:{AttributeIdFilter}, index:{ListIndexFilter}, tags:{Tags}, tId:{TransactionId}";

        /// <summary>
        /// Reads an unsigned 16-bit list id as a signed short: 40000 gives rest 7232, and -32768 +
        /// 7232 = -25536, while ids below 32768 pass unchanged. A null list or list id converts to
        /// 0.
        /// </summary>
        internal static short GetListId(RalretraAttributeList? list)
        {
            // Transform list id into signed short
            int listId = Convert.ToInt32(list?.Protocol?.ListId);
            if (listId >= 32768)
            {
                var rest = listId - 32768;
                return Convert.ToInt16(-32768 + rest);
            }
            return Convert.ToInt16(listId);
        }
    }

    /// <summary>
    /// Builds a single NativeAttributes.GetRaw request. Unlike the get command it has no tag or
    /// list fallback, so a get-all filter or an unresolved attribute marks it invalid.
    /// </summary>
    public class NativeAttributesGetRawCommand : INativeAttributesCommand
    {
        public short FamilyId { get; set; } = InterpretedFilter.FamilyDefaultId;
        public short AttributeId { get; set; } = InterpretedFilter.AttributeDefaultId;

        public NativeAttributesGetRawCommand(
            RalretraModel model,
            string filter,
            uint transactionId)
        {
            IsValidCmd = true;
            TransactionId = transactionId;
            var nativeFilter = new NativeAttributesGetFilter(filter);
            if (nativeFilter.IsGetAll) { IsValidCmd = false; return; }
            RalretraAttribute? attribute = RalretraItemFinder.GetRalretraAttribute(model, nativeFilter);
            if (attribute == null) { IsValidCmd = false; return; }
            FamilyId = Convert.ToInt16(attribute.Protocol.FamilyId);
            // As in the get command, an empty Cmd keeps the attribute id at -1 so the whole family
            // is requested.
            AttributeId = string.IsNullOrEmpty(nativeFilter.Cmd) ? AttributeId : Convert.ToInt16(attribute.Protocol.AttributeId);
        }

        public uint TransactionId { get; set; }
        public bool IsValidCmd { get; set; }

        public string GetCommandAsString() => $"NativeAttributes.GetRaw(familyId: {FamilyId}, attributeId: {AttributeId}, transactionId: {TransactionId})";

        public string GetNextCommandAsString() => $"NativeAttributes.GetNext(transactionId: {TransactionId})";

        public override string ToString() => $"fId:{FamilyId}, aId:{AttributeId}, tId:{TransactionId}";
    }
}
