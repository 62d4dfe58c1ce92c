/*
 * Turns each tag into producers: one TopLevelAttributeProducer for the tagged attributes outside
 * lists, plus one AttributeListProducer for each tagged list.
 */
using System.Collections.Generic;
using System.Linq;
using JalveLor.InternalAttributes.Producers;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes;

/// <summary>
/// Tag names of a filter; a tag selects the attributes and attribute lists carrying it.
/// </summary>
internal class TagCollection : TypedCollection<string>
{
    public TagCollection(IEnumerable<string> input) : base(input)
    {
    }

    public IEnumerable<IAttributeProducer> ConvertToProducers(ISendHelper sendHelper, RalretraModel ralretraModel)
    {
        var producers = new List<IAttributeProducer>();
        foreach (var tag in this)
        {
            // Attributes inside a list are left out here; they are reached only through a list
            // that carries the tag.
            var attributes = ralretraModel.Attributes.Where(a => a.List == null && a.Tags != null && a.Tags.Contains(tag)).ToList();
            // A tag that no top-level attribute carries adds no empty producer.
            if (attributes.Any())
            {
                producers.Add(new TopLevelAttributeProducer(sendHelper, ralretraModel, attributes));
            }

            // Tags are not merged, so an attribute or list carrying two of the given tags gets a
            // producer for each.
            producers.AddRange(ralretraModel.AttributeLists
                .Where(l => l.Tags != null && l.Tags.Contains(tag))
                .Select(l => new AttributeListProducer(sendHelper, ralretraModel, l)));
        }

        return producers;
    }
}
