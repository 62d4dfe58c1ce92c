using JalveLor.NativeAttributes.Filters;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Commands
{
    /// <summary>
    /// Builds one checksum request; a get-all filter marks the command invalid and leaves _filter
    /// null, so the string methods must not be called then. A filter that resolves to no family
    /// and no tag is invalid too, as it would ask for the unfiltered checksum.
    /// </summary>
    public class NativeAttributesChecksumCommand : INativeAttributesCommand
    {
        private readonly RawMode _rawMode;
        private readonly InterpretedFilter _filter;

        internal NativeAttributesChecksumCommand(RalretraModel model, string filter, uint transactionId, RawMode rawMode = RawMode.IncludeRaw)
        {
            IsValidCmd = true;
            TransactionId = transactionId;
            _rawMode = rawMode;
            var nativeFilter = new NativeAttributesGetFilter(filter);
            if (nativeFilter.IsGetAll) { IsValidCmd = false; return; }
            _filter = new InterpretedFilter(model, filter);
            IsValidCmd = _filter.FamilyId != InterpretedFilter.FamilyDefaultId || _filter.TagsFilter != InterpretedFilter.NoTagsFilter;
        }

        public uint TransactionId { get; set; }
        public bool IsValidCmd { get; set; }

        public string GetCommandAsString()
        {
            // The legacy raw form has no "no filter" value, so a -1 attribute or list index is
            // sent as 0.
            if (_rawMode == RawMode.IncludeRawLegacy)
            {
                var attrId = _filter.AttributeId == InterpretedFilter.AttributeDefaultId ? 0 : _filter.AttributeId;
                var listIdx = _filter.ListIndexFilter == InterpretedFilter.ListIndexFilterDefault ? 0 : _filter.ListIndexFilter;
                // The family id is passed through unchanged, so -1 can still be sent here.
                return $"NativeAttributes.GetRawChecksumExt(familyId: {_filter.FamilyId}, attributeId: {attrId}, listIndex: {listIdx}, transactionId: {TransactionId})";
            }
            
            var includeRaw = _rawMode == RawMode.IncludeRaw ? "1" : "0";
            return $"NativeAttributes.GetChecksumExt(familyIdFilter:{_filter.FamilyId}, attributeIdFilter:{_filter.AttributeId}, listIndexFilter: {_filter.ListIndexFilter}, tags: {_filter.TagsFilter}, includeRaw: {includeRaw}, transactionId: {TransactionId})";
        }

        public string GetNextCommandAsString()
        {
            throw new System.NotSupportedException("NativeAttributesChecksumCommand has no next command");
        }

        public override string ToString() =>
           $"fId:{_filter.FamilyId}, aId:{_filter.AttributeId}, tId:{TransactionId}";
    }
}
