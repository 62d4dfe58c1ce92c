/*
 * Turns a comma-separated filter string into the groups of attribute requests that the attribute
 * manager turns into producers. Each entry is split on '/' and sorted by how many parts it has.
 * One part is a family or, failing that, a tag. Two parts name an attribute or, failing that, an
 * attribute list. Three or four parts name a list, an index key and optionally one attribute
 * inside it. An entry whose family, tag, attribute or list cannot be found in the model throws, so
 * the constructor either finishes with every entry placed or fails as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Exceptions;
using JalveLor.Linking;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.InternalAttributes;

internal class AttributeFilter
{
    public AttributeFilter(string rawFilter, RalretraModel ralretraModel)
    {
        var subFilters = rawFilter.SplitTrim(',');
        var families = new List<string>();
        var tags = new List<string>();
        var topLevelAttributes = new List<RalretraAttribute>();
        var lists = new List<RalretraAttributeList>();
        var listSubsets = new ListSubsets();
        foreach (var subFilter in subFilters)
        {
            // RemoveEmptyEntries drops empty parts, so "Fam//List" and "/Fam/List/" both count as
            // two parts, and the part count picks the case below.
            var splitSubFilter = subFilter.Split('/', StringSplitOptions.RemoveEmptyEntries);
            switch (splitSubFilter.Length)
            {
                case 1:
                    // Families are checked before tags, so a name that is both a family and a tag
                    // is treated only as a family.
                    if (ralretraModel.Attributes.Any(a => a.Family == subFilter))
                    {
                        families.Add(subFilter);
                    }
                    else if (RalretraItemFinder.GetTag(ralretraModel, "NativeAttributes", "GetSpecified", subFilter).HasValue)
                    {
                        tags.Add(subFilter);
                    }
                    else
                        throw new JalveLorInvalidOperationException($"Could not find any family or tag matching: \"{subFilter}\"");
                    break;
                case 2:
                    var first = splitSubFilter[0];
                    var second = splitSubFilter[1];
                    var attribute = ralretraModel.LookupAttribute(first, second);
                    if (attribute != null)
                    {
                        topLevelAttributes.Add(attribute.CloneElement());
                        // Inside the switch, continue moves to the next entry, the same as the
                        // break at the end of this case.
                        continue;
                    }

                    var attrList = ralretraModel.LookupAttributeList(first, second);
                    if (attrList == null)
                    {
                        throw new JalveLorInvalidOperationException($"Could not find any attribute or list matching: \"{subFilter}\"");
                    }

                    lists.Add(attrList.Clone());

                    break;
                // For "Fam/List/Key/Attr" the list is Fam/List, the index key is "Key" and the
                // specific attribute is "Attr"; with only three parts the specific attribute stays
                // null.
                case 3 or 4:
                    var listFamily = splitSubFilter[0];
                    var listName = splitSubFilter[1];
                    var ralretraList = ralretraModel.LookupAttributeList(listFamily, listName)
                                  ?? throw new JalveLorInvalidOperationException($"Could not find any list matching: \"{subFilter}\"");
                    // The key stays a raw string here; ListSubsets.Add converts it when the list's
                    // index is an enum.
                    var keyValue = splitSubFilter[2];
                    var specificAttributeName = splitSubFilter.Length == RawSplitFourParts ? splitSubFilter[SpecificAttributeNameIndex] : null;
                    listSubsets.Add(ralretraList.Clone(), keyValue, specificAttributeName);
                    break;
                // Reached by five or more parts, and also by an entry with no non-empty parts.
                default:
                    throw new JalveLorInvalidOperationException($"Found more than 3 '/' in one of the filters in {rawFilter}");
            }
        }

        // The properties are assigned only here, after every entry has been placed, so a throw
        // above leaves no partly built filter.
        Families = new FamilyCollection(families);
        Tags = new TagCollection(tags);
        TopLevelAttributes = topLevelAttributes;
        Lists = lists;
        ListSubsets = listSubsets;
    }

    public FamilyCollection Families { get; private set; }
    public TagCollection Tags { get; private set; }
    public IReadOnlyCollection<RalretraAttribute> TopLevelAttributes { get; private set; }
    public IReadOnlyCollection<RalretraAttributeList> Lists { get; private set; }
    public ListSubsets ListSubsets { get; private set; }

    private const int RawSplitFourParts = 4;
    private const int SpecificAttributeNameIndex = 3;
}
