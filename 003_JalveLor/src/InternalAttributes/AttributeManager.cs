/*
 * Reads and writes attributes as JSON by splitting the work between a native path and a normal
 * path, chosen by the AttributeMode flags. For reading, the filter is reduced to what
 * NativeAttributesHandler can serve, and it is also parsed as a whole into an AttributeFilter
 * whose parts each become a producer. Producers run one at a time in the order they were added,
 * and their results are joined and serialized. For writing, the JSON is deserialized against the
 * model; attributes with a valid protocol go to a native setter and the rest go to a normal
 * setter. When no producer is built, Get logs an error and returns the serialized empty list,
 * whereas Set logs an error and returns false when no setter is built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Format;
using JalveLor.InternalAttributes.Producers;
using JalveLor.NativeAttributes;
using JalveLor.Robotics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.InternalAttributes;

internal static class AttributeManager
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    internal static async Task<string> GetAsJsonAsync(string filter,
                                                      ISendHelper sendHelper,
                                                      NativeAttributesHandler nativeAttributesHandler,
                                                      RalretraModel ralretraModel,
                                                      AttributeMode attributeMode = AttributeMode.All,
                                                      AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.V1,
                                                      CancellationToken cancellationToken = default)
    {
        var attributeProducers = new List<IAttributeProducer>();
        var outputAttributes = new List<RalretraAttribute>();
        if (attributeMode.HasFlag(AttributeMode.Native))
        {
            // The native path gets a reduced filter, but the normal path below still receives the
            // full original filter.
            var nativeFilter = NativeAttributesHandler.GetCompatibleFilter(filter, ralretraModel);
            // A null or empty reduction means nothing in the filter suits the native path, so no
            // native producer is added.
            if (!string.IsNullOrEmpty(nativeFilter))
            {
                _logger.IfLog(nativeFilter != filter, LogLevel.Info, $"Filter \"{filter}\" was reduced to \"{nativeFilter}\" for NativeAttributes");
                attributeProducers.Add(new NativeAttributesProducer(nativeFilter, nativeAttributesHandler));
            }
        }

        if (attributeMode.HasFlag(AttributeMode.Normal))
        {
            // The constructor throws on any entry it cannot match, and because producers only run
            // later, that throw happens before any producer has run.
            var attributeFilter = new AttributeFilter(filter, ralretraModel);
            // Producers are added in a fixed order: native first, then tags, families, whole lists
            // and list subsets, with all top-level attributes grouped into one final producer.
            attributeProducers.AddRange(attributeFilter.Tags.ConvertToProducers(sendHelper, ralretraModel));
            attributeProducers.AddRange(attributeFilter.Families.Select(f => new FamilyAttributeProducer(sendHelper, ralretraModel, f)));
            attributeProducers.AddRange(attributeFilter.Lists.Select(al => new AttributeListProducer(sendHelper, ralretraModel, al)));
            attributeProducers.AddRange(attributeFilter.ListSubsets.ConvertToProducers(sendHelper, ralretraModel));
            if (attributeFilter.TopLevelAttributes.Any())
            {
                attributeProducers.Add(new TopLevelAttributeProducer(sendHelper, ralretraModel, attributeFilter.TopLevelAttributes));
            }
        }

        _logger.IfLog(!attributeProducers.Any(), LogLevel.Error, $"Call for \"{filter}\", mode={attributeMode} resulted in no attribute producers");
        foreach (var attributeProducer in attributeProducers)
        {
            _logger.Debug(() => $"Getting from attribute producer: {attributeProducer}");
            // Each producer is handed the list built so far, so the order above decides what
            // earlier output a later producer can see.
            var producedAttributes = await attributeProducer.ProduceAttributesAsync(outputAttributes, cancellationToken);
            outputAttributes.AddRange(producedAttributes);
        }

        return outputAttributes.Serialize(Formatting.Indented, attributeJsonFormat);
    }

    internal static async Task<bool> SetJsonAsync(string jsonAttributes,
                                                  ISendHelper sendHelper,
                                                  NativeAttributesHandler nativeAttributesHandler,
                                                  RalretraModel model,
                                                  AttributeMode attributeMode = AttributeMode.All,
                                                  NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set,
                                                  CancellationToken cancellationToken = default)
    {
        var jsonObject = JObject.Parse(jsonAttributes);
        var attributes = RalretraFormatter.DeserializeAttributes(jsonObject, model, true).AsReadOnly();
        // Native attributes are removed only from this copy. Without the Native flag, attributes
        // with a valid protocol stay here and go to the normal setter.
        var mutableAttributes = attributes.ToList();
        var attributeSetters = new List<IAttributeSetter>();
        if (attributeMode.HasFlag(AttributeMode.Native))
        {
            var nativeAttributes = attributes.Where(IsNativeAttribute).ToList();
            mutableAttributes.RemoveAll(IsNativeAttribute);
            if (nativeAttributes.Any())
            {
                _logger.Debug($"Found {nativeAttributes.Count} native compatible attributes");
                attributeSetters.Add(new NativeAttributesSetter(nativeAttributes, nativeAttributesHandler, setMethod));
            }
        }

        if (attributeMode.HasFlag(AttributeMode.Normal) && mutableAttributes.Any())
        {
            _logger.Debug($"Found {mutableAttributes.Count} normal attributes");
            attributeSetters.Add(new NormalAttributeSetter(mutableAttributes, sendHelper));
        }

        // For example, Native-only mode with no protocol-valid attributes, or JSON that yields no
        // attributes at all, ends here with false.
        if (!attributeSetters.Any())
        {
            _logger.Error($"Set with {attributes.Count} resulted in 0 attributeSetters");
            return false;
        }

        // Every setter runs even after one fails, and the result is true only if every setter
        // returned true.
        var success = true;
        foreach (var setter in attributeSetters)
        {
            _logger.Debug($"Setting with {setter}");
            var singleSet = await setter.SetAttributesAsync(cancellationToken);
            success &= singleSet;
        }

        return success;
    }

    /// <summary>
    /// Decides the native split in SetJsonAsync: an attribute counts as native when its Protocol
    /// reports itself valid.
    /// </summary>
    private static bool IsNativeAttribute(RalretraAttribute attribute)
    {
        return attribute.Protocol.IsValid;
    }
}
