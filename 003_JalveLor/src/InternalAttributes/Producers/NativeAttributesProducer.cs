/*
 * Produces a filter's attributes with a single NativeAttributesHandler.GetAsync call and turns a
 * failed result into an exception.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes;
using JalveLor.RalretraParser;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Gets the attributes of a native filter in one NativeAttributes transfer.
/// </summary>
internal class NativeAttributesProducer : IAttributeProducer
{
    private readonly string _nativeFilter;
    private readonly NativeAttributesHandler _nativeAttributesHandler;

    public NativeAttributesProducer(string nativeFilter, NativeAttributesHandler nativeAttributesHandler)
    {
        _nativeFilter = nativeFilter;
        _nativeAttributesHandler = nativeAttributesHandler;
    }

    public async Task<IEnumerable<RalretraAttribute>> ProduceAttributesAsync(IEnumerable<RalretraAttribute> existingResults, CancellationToken cancellationToken = default)
    {
        // No attributes are filtered against existingResults here; the handler's items are
        // returned as they come.
        var result = await _nativeAttributesHandler.GetAsync(_nativeFilter, cancellationToken);
        if (!result.Success)
        {
            // A failure throws rather than returning an empty list, so the caller sees the filter
            // text together with the handler's error.
            throw new JalveLorInvalidOperationException($"Getting native attributes \"{_nativeFilter}\" failed: {result.Error}");
        }

        return result.Items;
    }

    public override string ToString() => $"{nameof(NativeAttributesProducer)}: {_nativeFilter}";
}
