/*
 * Reads a whole family by chaining producers. The top-level attributes come first, then one
 * AttributeListProducer for each list of the family, and each list producer reads every index
 * because no subsets are passed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Reads every attribute of a family: its top-level attributes, then its attribute lists.
/// </summary>
internal class FamilyAttributeProducer : IAttributeProducer
{
    private readonly ISendHelper _sendHelper;
    private readonly RalretraModel _ralretraModel;
    private readonly string _family;

    public FamilyAttributeProducer(ISendHelper sendHelper, RalretraModel ralretraModel, string family)
    {
        _sendHelper = sendHelper;
        _ralretraModel = ralretraModel;
        _family = family;
    }

    public async Task<IEnumerable<RalretraAttribute>> ProduceAttributesAsync(IEnumerable<RalretraAttribute> existingResults, CancellationToken cancellationToken = default)
    {
        var topLevel = _ralretraModel.Attributes.Where(a => a.Family == _family && a.List == null).ToList();
        // The top-level producer itself skips attributes whose paths are in existingResults and
        // attributes that cannot be read.
        var result = (await new TopLevelAttributeProducer(_sendHelper, _ralretraModel, topLevel).ProduceAttributesAsync(existingResults, cancellationToken)).ToList();
        foreach (var list in _ralretraModel.AttributeLists.Where(l => l.Family == _family))
        {
            // Each list producer gets the earlier results plus everything read so far. This way a
            // later list cannot return an attribute path that an earlier step already gave.
            result.AddRange(await new AttributeListProducer(_sendHelper, _ralretraModel, list).ProduceAttributesAsync(existingResults.Concat(result), cancellationToken));
        }

        return result;
    }

    public override string ToString() => $"{nameof(FamilyAttributeProducer)}: {_family}";
}
