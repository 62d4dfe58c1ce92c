/*
 * Answers NativeAttributes requests by collecting attribute values through internal requests,
 * packing them as CBOR, and returning that data in chunks or as a CRC. The request's transactionId
 * selects an Operation in _currentOperations. While an Operation has no packed data, its filters
 * become attribute-to-getter pairs. Each getter is run through the mower's own RalretraManager,
 * once per index for list attributes, and its outputs fill the attribute. Later requests with the
 * same id take the next chunk of at most 128 bytes, and the Operation is removed once it ends.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dahomey.Cbor.Attributes;
using NLog;
using Robotics.DemoMower.Exceptions;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;
using JalveLor.Protocols.Seltedor;
using System.Collections.Concurrent;
using System.Linq;
using JalveLor.Format;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Helpers;

namespace Robotics.DemoMower.RalretraManagers.NativeAttributes;

/// <summary>
/// A value of -1 in Family, AttributeOrList or ListIndex leaves that level open.
/// </summary>
internal class Filter
{
    public short Family { get; init; } = FamilyDefaultId;
    public const short FamilyDefaultId = -1;
    public short AttributeOrList { get; init; } = AttributeOrListDefaultId;
    public const short AttributeOrListDefaultId = -1;
    public int ListIndex { get; init; } = ListIndexFilterDefault;
    public const int ListIndexFilterDefault = -1;
    public string Tag { get; init; }
    public bool IncludeRaw { get; init; }

    public override string ToString()
    {
        return $"Family: {Family}, AttributeOrList: {AttributeOrList}, ListIndex: {ListIndex}, Tag: {Tag}, IncludeRaw: {IncludeRaw}";
    }
}

/// <summary>
/// Manages NativeAttributes-requests, returns RawData and checksum.
/// </summary>
public class NativeAttributesManager : RalretraManagerBase
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Entries are keyed by transactionId and live across requests until the operation ends. A
    /// later request with the same id reuses the stored state whatever its command.
    /// </summary>
    private readonly Dictionary<int, Operation> _currentOperations = new ();

    public NativeAttributesManager(DemoMower demoMower) : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "NativeAttributes")
        {
            response = null;
            return false;
        }

        var operation = GetOrCreateOperation(request);

        // HasCollectedInternalData is true only when RawData has bytes. An operation whose CBOR
        // came out empty therefore collects again on each request.
        if (!operation.HasCollectedInternalData)
        {
            var model = _demoMower.GetCachedRalretraModel(nodeLink);

            var filterModels = operation.GetFilterModels(model);

            _logger.Debug("Running internal commands for NativeAttributes-filter");
            var attributes = new List<RalretraAttribute>();
            foreach (var filterModel in filterModels)
            {
                var attributeGetters = filterModel.AttributeGetters;
                // Getters whose attribute has a ParamIndex are grouped under their list. All
                // others fall under a null key and are run once each.
                var list = attributeGetters.GroupBy(pair => !string.IsNullOrEmpty(pair.Key.ParamIndex) ? pair.Key.List : null);

                foreach (var attributeGetter in list)
                {
                    if (attributeGetter.Key is not { } key)
                    {
                        foreach (var (attribute, element) in attributeGetter)
                        {
                            element.LinkId = request.LinkId;

                            var context = RunInternalCommand(element);

                            FillArgumentsFromElement(attribute, context);
                            attributes.Add(attribute);
                        }

                        continue;
                    }

                    // If there is a list-index on the filter, only that index is used
                    var indexesWithValue = filterModel.Filter.ListIndex == Filter.ListIndexFilterDefault
                        ? GetIndexesForList(request.LinkId, key, model)
                        : new List<string>{filterModel.Filter.ListIndex.ToString()};
                    // For each index, both the attribute and its getter are cloned so that every
                    // index keeps its own values. For example, a size query that returns 3 gives
                    // indexes "0", "1" and "2", and every getter in the group runs three times.
                    foreach (var index in indexesWithValue)
                    {
                        foreach (var (attribute, element) in attributeGetter)
                        {
                            var attributeClone = attribute.CloneElement();
                            attributeClone.IndexParameter.Value = index;

                            var elementClone = element.CloneElement();
                            elementClone.LinkId = request.LinkId;
                            elementClone.InParameters[attribute.ParamIndex].Value = index;

                            var context =
                                RunInternalCommand(elementClone);

                            FillArgumentsFromElement(attributeClone, context);

                            attributes.Add(attributeClone);
                        }
                    }
                }
            }

            operation.PackAsCbor(attributes.ToArray(), model);
        }

        try
        {
            // The finally block removes an ended operation even when building the reply throws.
            CreateNextData(operation, request, out response);
            return true;
        }
        finally
        {
            if (operation.Ended)
                _currentOperations.Remove(operation.NativeAttributesTransactionId);
        }
    }

    private static void FillArgumentsFromElement(RalretraAttribute attribute, RalretraElement internalResponse)
    {
        // Each output of the internal response is copied into the attribute parameter of the same
        // name. An output the attribute lacks throws a fatal exception.
        foreach (var (name, arg) in internalResponse.OutParameters)
        {
            if (!attribute.Parameters.TryGetValue(name, out var attrArg))
            {
                throw ThrowHelper.FatalException($"Expected attribute {attribute.Family}/{attribute.Name} to have parameter {name}");
            }

            attrArg.Value = arg.ValueAsObject;
        }
    }

    private RalretraElement RunInternalCommand(RalretraElement request)
    {
        _logger.Info("Running internal command " + request.FamilyAndCommand + " for NativeAttributes operation");
        // The result of TryHandleRequest is ignored. Single throws unless exactly one response
        // came back.
        _demoMower.RalretraManager.TryHandleRequest(request, out var responses);
        return responses.Single();
    }

    private void CreateNextData(Operation operation, RalretraElement request, out RalretraElement response)
    {
        // Each reply carries at most BatchSize bytes. For example, 300 packed bytes go out as 128,
        // 128 and 44, and endOfData becomes true on the third reply.
        var bytesSentThisOperation = Math.Min(operation.RawData!.Length - operation.BytesSent, BatchSize);

        var chunk = operation.RawData[new Range(operation.BytesSent, operation.BytesSent + bytesSentThisOperation)];

        operation.BytesSent += bytesSentThisOperation;

        response = request.CloneAsResponse();

        if (operation.Mode == OperationMode.All)
        {
            response.OutParameters["data"].Value = chunk;
            response.OutParameters["length"].Value = bytesSentThisOperation;
            response.OutParameters["endOfData"].Value = operation.BytesSent == operation.RawData.Length;
            if (response.OutParameters.TryGetValue("totalLength", out var tl))
            {
                tl.Value = operation.RawData.Length;
            }
        }

        // In ChecksumOnly mode only crc32 is set. In All mode it is added when the element defines
        // it. Either way it covers the whole packed data, not just this chunk.
        if (operation.Mode is OperationMode.ChecksumOnly || response.OutParameters.ContainsKey("crc32"))
        {
            response.OutParameters["crc32"].Value = Crc32.CalculateCrc32(operation.RawData, 0);
        }
    }

    /// <summary>
    /// Only "sizeQuery" ranges are handled. The Get element is run, and its single output is read
    /// as the count, giving indexes "0" up to count minus 1. A count of 0 gives no indexes, so the
    /// list adds no attributes.
    /// </summary>
    private IReadOnlyCollection<string> GetIndexesForList(uint linkId, RalretraAttributeList list, RalretraModel ralretraModel)
    {
        var result = new List<string>();

        if (list.IndexParam.Type.Range.Type == "sizeQuery")
        {
            if (!ralretraModel.Elements.TryGetValue(list.IndexParam.Type.Range.Get, out var sizeQuery))
            {
                throw ThrowHelper.FatalException("Could not find RalretraElement for sizeQuery: " + list.IndexParam.Type.Range.Get);
            }

            // This sets the link id on the model's own element, not on a clone.
            sizeQuery.LinkId = linkId;

            var context = RunInternalCommand(sizeQuery);

            var size = context.OutParameters.Single().Value.ValueAsInt32;

            for (var i = 0; i < size; i++)
            {
                result.Add(i.ToString());
            }
        }
        else
        {
            throw ThrowHelper.FatalException("Unhandled range type: " + list.IndexParam.Type.Range.Type);
        }

        return result;
    }

    private const int BatchSize = 128;

    private Operation GetOrCreateOperation(RalretraElement request)
    {
        var transactionId = request.InParameters["transactionId"].ValueAsInt32;

        if (!_currentOperations.ContainsKey(transactionId))
        {
            _currentOperations[transactionId] = new Operation(request);
        }

        return _currentOperations[transactionId];
    }
}

/// <summary>
/// Holds one transaction's state: the filters, the packed CBOR data and how much of it has been
/// sent.
/// </summary>
internal class Operation
{
    /// <summary>
    /// Reads the transaction id, the mode (the checksum commands want only the CRC) and the filters:
    /// the CBOR list of [family, attribute or list, list index] of the GetSpecified commands, else the
    /// single filter given by parameters; a parameter left out keeps that level open.
    /// </summary>
    public Operation(RalretraElement request)
    {
        var parameters = request.InParameters;
        NativeAttributesTransactionId = parameters["transactionId"].ValueAsInt32;
        // Any command whose name contains "Checksum" replies only with a CRC.
        Mode = request.Command.Contains("Checksum") ? OperationMode.ChecksumOnly : OperationMode.All;
        var tag = parameters.TryGetValue("tags", out var tags) ? tags.ValueAsString : null;
        var includeRaw = parameters.TryGetValue("includeRaw", out var raw) && raw.ValueAsBool;

        if (request.Command.StartsWith("GetSpecified"))
        {
            var selector = Dahomey.Cbor.Cbor.Deserialize<MultiFilterCborModel>(parameters["data"].ValueAsByteArray);
            // The unchecked casts wrap values outside the short range. For example, a family of
            // 65535 becomes -1, the same as the open value.
            Filters = selector.Filters.Select(f => new Filter
            {
                Family = f.Length > 0 ? unchecked((short)f[0]) : Filter.FamilyDefaultId,
                AttributeOrList = f.Length > 1 ? unchecked((short)f[1]) : Filter.AttributeOrListDefaultId,
                ListIndex = f.Length > 2 ? (int)f[2] : Filter.ListIndexFilterDefault,
                Tag = tag,
                IncludeRaw = includeRaw,
            }).ToArray();
            return;
        }

        // The primary parameter name is tried first, then the alternative. The value is cut down
        // to a short without an overflow check.
        short ShortOrDefault(string name, string alternativeName, short defaultValue) =>
            parameters.TryGetValue(name, out var p) || parameters.TryGetValue(alternativeName, out p) ? unchecked((short)p.ValueAsInt64) : defaultValue;

        Filters =
        [
            new Filter
            {
                Family = ShortOrDefault("familyIdFilter", "familyId", Filter.FamilyDefaultId),
                AttributeOrList = ShortOrDefault("attributeIdFilter", "attributeId", Filter.AttributeOrListDefaultId),
                ListIndex = ShortOrDefault("listIndexFilter", "listIndex", Filter.ListIndexFilterDefault),
                Tag = tag,
                IncludeRaw = includeRaw,
            }
        ];
    }

    public Filter[] Filters { get; init; } = [];

    public OperationMode Mode { get; init; }

    public int NativeAttributesTransactionId { get; init; }

    /// <summary>
    /// RawData stays null until PackAsCbor runs.
    /// </summary>
    public bool HasCollectedInternalData => RawData?.Any() == true;
    public byte[]? RawData { get; set; }
    public int BytesSent { get; set; }

    /// <summary>
    /// All mode ends once every byte has been sent. ChecksumOnly mode ends right after its first
    /// reply.
    /// </summary>
    public bool Ended
    {
        get
        {
            return Mode switch
            {
                OperationMode.All => RawData != null && BytesSent == RawData.Length,
                OperationMode.ChecksumOnly => true,
                _ => throw ThrowHelper.FatalException($"Unknown {nameof(OperationMode)}: {Mode}")
            };
        }
    }

    internal void PackAsCbor(RalretraAttribute[] attributes, RalretraModel ralretraModel)
    {
        RawData = NativeAttributesHandler.ConvertToCbor(attributes, ralretraModel, SelteDor);
    }

    /// <summary>
    /// For each filter, the selected attributes are paired with clones of the elements named by
    /// their Get. Attributes with no Protocol, or with RawOnly set, are left out.
    /// </summary>
    internal FilterModel[] GetFilterModels(RalretraModel ralretraModel)
    {
        var result = new List<FilterModel>();
        foreach (var filter in Filters)
        {
            var attributesFromFilter = GetAttributesForFilter(filter, ralretraModel).Where(a => a.Protocol is { RawOnly: false });

            var model = attributesFromFilter.ToDictionary(att => att, att =>
            {
                ralretraModel.Elements.TryGetValue(att.Get, out var element);
                return element!.CloneElement();
            });

            result.Add(new FilterModel
            {
                Filter = filter,
                AttributeGetters = model
            });
        }

        return result.ToArray();
    }

    internal class FilterModel
    {
        public required Filter Filter { get; init; }
        public required IReadOnlyDictionary<RalretraAttribute, RalretraElement> AttributeGetters { get; init; }
    }

    private class MultiFilterCborModel
    {
        /// <summary>
        /// Group of (filters) that could select (Family ID, Attribute ID or [List ID, Index])
        /// </summary>
        [CborProperty("f")]
        public uint[][] Filters { get; init; } = null!;
    }

    private static readonly SelteDor SelteDor = new (null);

    /// <summary>
    /// With an id given, the first attribute with that family and id is taken. Failing that, a list
    /// with that id is found and every attribute of that list is taken. If neither exists, a fatal
    /// exception is thrown. Family ids are compared as the text of the short value.
    /// </summary>
    private static RalretraAttribute[] GetAttributesForFilter(Filter filter, RalretraModel ralretraModel)
    {
        var result = new List<RalretraAttribute>();
        if (filter.AttributeOrList != Filter.AttributeOrListDefaultId)
        {
            var thisOne = ralretraModel.Attributes
                .FirstOrDefault(a => a.Protocol is { } p && p.FamilyId == filter.Family.ToString() && OverflowEqual(p.AttributeId, filter.AttributeOrList));
            if (thisOne is not null)
            {
                result.Add(thisOne.CloneElement());
            }
            else
            {
                var potentialList = ralretraModel.AttributeLists.FirstOrDefault(al => al.Protocol is { } p && p.FamilyId == filter.Family.ToString() && OverflowEqual(p.ListId, filter.AttributeOrList))
                    ?? throw ThrowHelper.FatalException($"Could not find attribute or list matching: {filter.Family} {filter.AttributeOrList}, in {ralretraModel.Version}");

                var list = ralretraModel.Attributes.Where(a => a.Family == potentialList.Family && a.List?.Name == potentialList.Name)
                    .Select(at => at.CloneElement());
                result.AddRange(list);
            }
        }
        else
        {
            // With no AttributeOrList set, every attribute of the family is taken; with no Family
            // either, every attribute.
            var all = ralretraModel.Attributes
                .Where(a => filter.Family == Filter.FamilyDefaultId || a.Protocol.FamilyId == filter.Family.ToString())
                .Select(at => at.CloneElement());
            result.AddRange(all);
        }

        return result.ToArray();
    }

    internal static bool OverflowEqual(string a, short b)
    {
        // The id text is parsed as an int and then cut down to a short. For example, "65535"
        // matches -1 and "32768" matches -32768. Text that is not a number throws.
        return unchecked((short)int.Parse(a)) == b;
    }
}
