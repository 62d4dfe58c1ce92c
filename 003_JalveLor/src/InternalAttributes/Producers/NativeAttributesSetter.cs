/*
 * Writes a prepared list of attributes with one NativeAttributesHandler.SetAttributesAsync call
 * using the chosen set method, and passes on the handler's success flag.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.AlleZo;
using JalveLor.NativeAttributes;
using JalveLor.RalretraParser;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Writes attributes in one NativeAttributes transfer.
/// </summary>
internal class NativeAttributesSetter : IAttributeSetter
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly List<RalretraAttribute> _attributes;
    private readonly NativeAttributesHandler _nativeAttributesHandler;
    private readonly NativeAttributesSetMethod _setMethod;

    public NativeAttributesSetter(List<RalretraAttribute> attributes, NativeAttributesHandler nativeAttributesHandler, NativeAttributesSetMethod setMethod)
    {
        _attributes = attributes;
        _nativeAttributesHandler = nativeAttributesHandler;
        _setMethod = setMethod;
    }

    public async Task<bool> SetAttributesAsync(CancellationToken cancellationToken = default)
    {
        // The whole list goes in one call, so success or failure applies to the batch as a whole,
        // not to single attributes.
        var result = await _nativeAttributesHandler.SetAttributesAsync(_attributes, cancellationToken, setMethod: _setMethod);
        if (!result.Success)
        {
            // A failure is only logged and reported as false, with no exception, unlike
            // NativeAttributesProducer.
            _logger.Error($"Setting {_attributes.Count} native attributes failed: {result.Error}");
        }

        return result.Success;
    }

    public override string ToString() => $"{nameof(NativeAttributesSetter)}: {_attributes.Count} attributes, {_setMethod}";
}
