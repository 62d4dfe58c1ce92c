/*
 * Reads one attribute list entry by entry through NormalAttributeReader and returns only the
 * attributes whose path is not already in the results passed in. The entries are either the
 * subsets given to the constructor or, when none were given, one subset for each index value the
 * reader finds for the list: enum values, or 0 to size-1 from a size query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Reads the attributes of an attribute list for each of its indexes, or only for the requested
/// subsets (an index, optionally narrowed to one attribute).
/// </summary>
internal class AttributeListProducer : IAttributeProducer
{
    private readonly ISendHelper _sendHelper;
    private readonly RalretraModel _ralretraModel;
    private readonly RalretraAttributeList _list;
    private readonly IReadOnlyCollection<ListIndexSubset>? _subsets;

    public AttributeListProducer(ISendHelper sendHelper, RalretraModel ralretraModel, RalretraAttributeList list, IEnumerable<ListIndexSubset>? subsets = null)
    {
        _sendHelper = sendHelper;
        _ralretraModel = ralretraModel;
        _list = list;
        // A null subsets argument stays null, which makes ProduceAttributesAsync ask the device
        // for every index; an empty sequence is not null and so reads nothing.
        _subsets = subsets?.ToList();
    }

    public async Task<IEnumerable<RalretraAttribute>> ProduceAttributesAsync(IEnumerable<RalretraAttribute> existingResults, CancellationToken cancellationToken = default)
    {
        var listAttributes = _ralretraModel.Attributes
            .Where(a => a.Family == _list.Family && a.List?.Name == _list.Name && NormalAttributeReader.IsReadable(a))
            .ToList();
        // The index lookup gets no cancellation token, and it throws when the list has neither an
        // enum index nor a size query the model knows.
        var subsets = _subsets ?? (await NormalAttributeReader.GetIndexValuesAsync(_sendHelper, _ralretraModel, _list)).Select(i => new ListIndexSubset(i)).ToList();

        var result = new List<RalretraAttribute>();
        foreach (var subset in subsets)
        {
            // A subset without a specific name takes every readable attribute of the list; a name
            // that none of them has reads nothing for that index.
            foreach (var attribute in listAttributes.Where(a => subset.SpecificAttributeName == null || a.Name == subset.SpecificAttributeName))
            {
                var read = await NormalAttributeReader.ReadAsync(_sendHelper, _ralretraModel, attribute, subset.IndexValue, cancellationToken);
                if (read != null)
                    result.Add(read);
            }
        }

        // The filter runs after all the reads, so entries already in existingResults are still
        // sent to the device and only their results are dropped.
        return NormalAttributeReader.ExceptExisting(result, existingResults).ToList();
    }

    public override string ToString() => $"{nameof(AttributeListProducer)}: {_list.Family}/{_list.Name}";
}
