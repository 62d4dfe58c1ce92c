/*
 * Fills board info for a mower node from NativeAttributes data and falls back to the base
 * provider's default path when the node is not known. The first PopulateBaseConfigForBoard call
 * that finds the cache empty fetches all SystemNodeInfo attributes in one query, groups them by
 * index parameter, and stores each group under a key built from node type and name; later calls
 * reuse that cache. Versions, board type and serial number come from the cached attributes through
 * FindAttributeValue. LandelioId, revision and production time are still read per node through
 * SendHelper. IsSupported reports whether both commands this path depends on can be executed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using JalveLor.NativeAttributes;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.MowerInterface.G4;

internal class NativeAttributesConfigProvider : DefaultConfigProvider
{
    private readonly NativeAttributesHandler _nativeAttributesHandler;

    /// <summary>
    /// Attributes per node, keyed by GetNodeId. The cache is filled on the first call that finds it
    /// empty and is never cleared.
    /// </summary>
    private readonly
        Dictionary<string, RalretraAttribute[]>
        _cachedAttributes;

    public NativeAttributesConfigProvider(ISendHelper sendHelper, NativeAttributesHandler nativeAttributesHandler) : base(sendHelper)
    {
        _nativeAttributesHandler = nativeAttributesHandler ?? throw new ArgumentNullException(nameof(nativeAttributesHandler));
        _cachedAttributes = new Dictionary<string, RalretraAttribute[]>();
    }

    public override async Task PopulateBaseConfigForBoard(IMowerNode node, BaseBoardInfo info)
    {
        // An empty cache means no lookup has filled it yet. If the query yields no usable groups,
        // the cache stays empty and the next call queries again.
        if (!_cachedAttributes.Any())
        {
            _logger.Trace("Getting config information via NativeAttributes");

            var response =
                await _nativeAttributesHandler.GetAsync("SystemNodeInfo", timeout: 300, ignoreCache: false,
                    includeRaw: false, useCommunicationLock: false);
            // Items without an index parameter string are dropped. Items that share one index
            // value belong to the same node, so each group holds all attributes of one node.
            foreach (var nodeGroup in response.Items.Where(i =>
                         i.IndexParameter != null && !string.IsNullOrEmpty(i.IndexParameter.ValueAsString)).GroupBy(
                         i => i.IndexParameter.ValueAsString))
            {
                // First throws if a group lacks a NodeType or NodeName attribute. Add throws if
                // two groups produce the same type-name key.
                var nodeType = nodeGroup.First(a => a.Name == "NodeType").Parameters.First().Value.ValueAsInt32;
                var nodeName = nodeGroup.First(a => a.Name == "NodeName").Parameters.First().Value.ValueAsString;

                _cachedAttributes.Add(GetNodeId(nodeType, nodeName), nodeGroup.ToArray());
            }

            _logger.Trace(
                () =>
                    $"Got configs for {_cachedAttributes.Select(a => a.Key).StringJoin(", ")} using NativeAttributes");
        }

        // A node that is absent from the cache takes the base class's default path instead of the
        // attribute path.
        var nodeId = GetNodeId(node.Type, node.Name);

        if (!_cachedAttributes.TryGetValue(nodeId, out var nodeAttributes))
        {
            await PopulateBaseConfigForBoardDefaultImpl(node, info);

            return;
        }

        var appSW = FindAttributeValue(nodeAttributes, "SystemNodeInfo", "SwVersionStringAppl",
            "versionStr");
        info.SoftwareVersion = appSW?.ValueAsString;
        info.SoftwareBuildNr = appSW?.ValueAsString;
        info.BootSoftwareVersion = FindAttributeValue(nodeAttributes, "SystemNodeInfo", "SwVersionStringBoot",
            "versionStr")?.ValueAsString;
        info.Type = FindAttributeValue(nodeAttributes, "SystemNodeInfo", "BoardType", "boardType")
            ?.DescriptiveValue;
        info.SerialNumber = FindAttributeValue(nodeAttributes, "SystemNodeInfo", "HwSerialNumberString",
            "serialNumberStr")?.ValueAsString;
        // A serial number longer than nine characters is cut to its first nine; for example, a
        // 12-character string keeps characters 0 to 8.
        if (info.SerialNumber?.Length > 9)
            info.SerialNumber = info.SerialNumber?[..9];
        // These three values are fetched from the given node on every call and are not taken from
        // the cache.
        info.LandelioId = await SendHelper.Get<string>("HwInfo.GetLandelioId()", "landelioId", node);
        info.Revision = await SendHelper.Get<string>("HwInfo.GetHardwareRevision()", "hardwareRevision", node);
        info.ProductionTime = await SendHelper.Get<DateTime>("HwInfo.GetProductionTime()", "productionTime", node);
    }

    public bool IsSupported()
    {
        return this.SendHelper.CanExecuteCommand("SystemNodeInfo.GetNodeName(index: 0)") &&
               this.SendHelper.CanExecuteCommand(
                   "NativeAttributes.GetSpecifiedExt(transactionId: {0}, crc32: {0}, tags: {0}, includeRaw: {0}, length: {0}, data: {0})");
    }

    private static string GetNodeId(int type, string nodeName)
    {
        // For example, type 17 and name "Main" give "17-Main". The same format is used both when
        // filling the cache and when reading it.
        return $"{type}-{nodeName}";
    }

    /// <summary>
    /// Logs a warning and returns null when the attribute or its named parameter is missing, which
    /// is why callers use ?. on the result.
    /// </summary>
    private static RalretraArgument FindAttributeValue(IEnumerable<RalretraAttribute> attributes, string family,
        string attributeName,
        string parameterName)
    {
        var versionAttribute = attributes.FirstOrDefault(a => a.Family == family && a.Name == attributeName);
        if (versionAttribute == null)
        {
            _logger.Warn($"Could not find expected attribute: {family}/{attributeName} in cache");
            return null;
        }

        if (!versionAttribute.Parameters.TryGetValue(parameterName, out var arg))
        {
            _logger.Warn($"Could not find expected parameter: {parameterName}, under cached attribute: {family}/{versionAttribute}");
            return null;
        }

        return arg;
    }


    static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
}
