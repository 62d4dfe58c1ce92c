/*
 * Reads a fixed set of attributes that have no index, one Get request each. Attributes whose paths
 * are already in existingResults, and attributes NormalAttributeReader cannot read, are skipped
 * before anything is sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Reads the given attributes (not list attributes) one by one.
/// </summary>
internal class TopLevelAttributeProducer : IAttributeProducer
{
    private readonly ISendHelper _sendHelper;
    private readonly RalretraModel _ralretraModel;
    private readonly IReadOnlyCollection<RalretraAttribute> _attributes;

    public TopLevelAttributeProducer(ISendHelper sendHelper, RalretraModel ralretraModel, IReadOnlyCollection<RalretraAttribute> attributes)
    {
        _sendHelper = sendHelper;
        _ralretraModel = ralretraModel;
        _attributes = attributes;
    }

    public async Task<IEnumerable<RalretraAttribute>> ProduceAttributesAsync(IEnumerable<RalretraAttribute> existingResults, CancellationToken cancellationToken = default)
    {
        var result = new List<RalretraAttribute>();
        // Here the existing results are filtered out before reading, so nothing already produced
        // is requested again.
        foreach (var attribute in NormalAttributeReader.ExceptExisting(_attributes, existingResults).Where(NormalAttributeReader.IsReadable))
        {
            // A null index leaves the request's in-parameters as cloned. A refused read returns
            // null and is dropped, so the result can hold fewer attributes than were given.
            var read = await NormalAttributeReader.ReadAsync(_sendHelper, _ralretraModel, attribute, null, cancellationToken);
            if (read != null)
                result.Add(read);
        }

        return result;
    }

    /// <summary>
    /// Lists every attribute given to the producer, including those it will skip.
    /// </summary>
    public override string ToString() => $"{nameof(TopLevelAttributeProducer)}: {string.Join(", ", _attributes.Select(a => a.Family + "/" + a.Name))}";
}
