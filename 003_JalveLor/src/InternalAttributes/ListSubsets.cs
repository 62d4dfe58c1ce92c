/*
 * Groups the requested index subsets by list, keyed as "Family/Name", so each list produces a
 * single AttributeListProducer that carries every index asked for on it. Add writes to both
 * dictionaries under the same key, which lets ConvertToProducers look up the subsets for each
 * stored list.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Exceptions;
using JalveLor.Format;
using JalveLor.InternalAttributes.Producers;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes;

internal class ListSubsets
{
    private readonly Dictionary<string, RalretraAttributeList> _attributeLists = new();
    private readonly Dictionary<string, List<ListIndexSubset>> _indexSubsets = new();

    public void Add(RalretraAttributeList ralretraAttributeList, object indexValue, string specificAttributeName = null)
    {
        var key = @$"{ralretraAttributeList.Family}/{ralretraAttributeList.Name}";
        // A second Add for the same list replaces the stored list object but keeps the subsets
        // collected so far.
        _attributeLists[key] = ralretraAttributeList;
        if (!_indexSubsets.TryGetValue(key, out var subsets))
        {
            subsets = new List<ListIndexSubset>();
            _indexSubsets[key] = subsets;
        }

        // For an enum index, a string such as "Red" is replaced by the Value of the first enum
        // element that MatchesStringValue accepts; if none matches, this throws. Other index
        // values are stored as given.
        if (ralretraAttributeList.IndexParam.Type.IsEnum)
        {
            if (indexValue is string indexValueStr)
            {
                indexValue = ralretraAttributeList.IndexParam.Type.EnumElements.FirstOrDefault(e => e.MatchesStringValue(indexValueStr))?.Value
                             ?? throw new JalveLorInvalidOperationException($"Could not find enum element matching index: {indexValueStr}");
            }
        }
        
        subsets.Add(new ListIndexSubset(indexValue, specificAttributeName));
    }

    public IEnumerable<AttributeListProducer> ConvertToProducers(ISendHelper sendHelper, RalretraModel ralretraModel)
    {
        var listProducers = new List<AttributeListProducer>();
        // Both dictionaries always share the same keys, so the lookup in _indexSubsets cannot
        // miss.
        foreach (var key in _attributeLists.Keys)
        {
            listProducers.Add(new AttributeListProducer(sendHelper, ralretraModel, _attributeLists[key], _indexSubsets[key]));
        }

        return listProducers;
    }
}
