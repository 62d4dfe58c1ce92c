/*
 * Holds native attributes in three maps and converts them to and from flat lists of
 * NativeAttribute. Simple attributes are keyed by attribute id and serialized under CBOR key "s".
 * The list map (list id, then index, then attribute id) and the flat-list map (attribute id, then
 * index) are hidden from CBOR here and exposed by the list and flat-list subclasses. Add and the
 * constructors fill only the simple and list maps, while both Get methods read all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor.Attributes;

namespace JalveLor.NativeAttributes.Models;

public class NativeAttributesBaseModel
{
    [CborProperty("s")]
    public IDictionary<uint, byte[]> SimpleAttributes { get; set; } = new Dictionary<uint, byte[]>();
    [CborIgnore]
    protected IDictionary<uint, IDictionary<uint, byte[]>> FlatListAttr { get; set; } = new Dictionary<uint, IDictionary<uint, byte[]>>();
    [CborIgnore]
    protected NativeAttributeDictionary<uint, Dictionary<uint, Dictionary<uint, byte[]>>> ListAttr { get; set; } = new NativeAttributeDictionary<uint, Dictionary<uint, Dictionary<uint, byte[]>>>();

    public NativeAttributesBaseModel() { }

    public NativeAttributesBaseModel(NativeAttribute a)
    {
        Add(a);
    }

    public NativeAttributesBaseModel(IEnumerable<NativeAttribute> items)
    {
        foreach (var item in items)
            Add(item);
    }

    /// <summary>
    /// A ListId routes the attribute to the list map, where Index is then required; otherwise it
    /// goes to the simple map. A repeated id, or a repeated id at the same list and index, makes
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    public void Add(NativeAttribute n)
    {
        if (n.ListId != null)
            AddListItem(n);
        else
            AddSimpleItem(n.Id, n.Data);
    }

    internal List<NativeAttribute> GetNativeAttributes()
    {
        var objects = new List<NativeAttribute>();
        foreach (var simpleItem in SimpleAttributes)
            objects.Add(CreateFromSimpleItem(simpleItem));
        // The result holds the simple items first, then the list items, then the flat-list items.
        foreach (var (familyId, familyList) in ListAttr)
        {
            foreach (var fnp in familyList)
                objects.AddRange(CreateFromListItem(fnp, familyId));
        }
        foreach (var flatListItem in FlatListAttr)
            objects.AddRange(CreateFromFlatListItem(flatListItem));
        return objects;
    }

    /// <summary>
    /// Groups items by the outer key of each map. That key is the attribute id for simple and
    /// flat-list items but the list id for list items, so a list id equal to some attribute id
    /// shares that attribute's bucket.
    /// </summary>
    internal Dictionary<uint, List<NativeAttribute>> GetNativeAttributesSortedById()
    {
        var objects = new Dictionary<uint, List<NativeAttribute>>();
        foreach (var simpleItem in SimpleAttributes)
        {
            if (!objects.TryGetValue(simpleItem.Key, out var sl))
            {
                sl = new List<NativeAttribute>();
                objects.Add(simpleItem.Key, sl);
            }
            sl.Add(CreateFromSimpleItem(simpleItem));
        }
        foreach (var (familyId, familyList) in ListAttr)
        {
            if (!objects.TryGetValue(familyId, out var fl))
            {
                fl = new List<NativeAttribute>();
                objects.Add(familyId, fl);
            }

            foreach (var fnp in familyList)
                fl.AddRange(CreateFromListItem(fnp, familyId));
        }
        foreach (var flatListItem in FlatListAttr)
        {
            if (!objects.TryGetValue(flatListItem.Key, out var fl))
            {
                fl = new List<NativeAttribute>();
                objects.Add(flatListItem.Key, fl);
            }

            fl.AddRange(CreateFromFlatListItem(flatListItem));
        }
        return objects;
    }

    private void AddSimpleItem(uint id, byte[] data)
    {
        SimpleAttributes.Add(id, data);
    }

    private void AddListItem(NativeAttribute nativeAttribute)
    {
        if (nativeAttribute.ListId == null)
            throw new NativeAttributeInvalidOperationException("Cannot call AddListItem without list-id", nativeAttribute);
        uint familyId = nativeAttribute.ListId.GetValueOrDefault();

        if (nativeAttribute.Index == null)
            throw new NativeAttributeInvalidOperationException("Cannot call AddListItem without index-value", nativeAttribute);
        uint index = nativeAttribute.Index.GetValueOrDefault();

        // The inner dictionaries are created the first time a list id, or an index within that
        // list, is used.
        if (!ListAttr.TryGetValue(familyId, out var family))
        {
            family = new Dictionary<uint, Dictionary<uint, byte[]>>();
            ListAttr.Add(familyId, family);
        }
        if (!family.TryGetValue(index, out var dictionary))
        {
            dictionary = new Dictionary<uint, byte[]>();
            family.Add(index, dictionary);
        }

        dictionary.Add(nativeAttribute.Id, nativeAttribute.Data);
    }

    private NativeAttribute CreateFromSimpleItem(KeyValuePair<uint, byte[]> pair)
    {
        return new NativeAttribute(pair.Key, pair.Value);
    }

    private List<NativeAttribute> CreateFromListItem(KeyValuePair<uint, Dictionary<uint, byte[]>> pair, uint familyAndListId)
    {
        // Here the pair key is the index and the inner keys are attribute ids; every item gets the
        // list id passed in.
        return pair.Value.Select(item => new NativeAttribute(item.Key, item.Value) { Index = pair.Key, ListId = familyAndListId }).ToList();
    }

    private List<NativeAttribute> CreateFromFlatListItem(KeyValuePair<uint, IDictionary<uint, byte[]>> pair)
    {
        // Here the pair key is the attribute id and the inner keys are indexes; ListId is not set.
        return pair.Value.Select(item => new NativeAttribute(pair.Key, item.Value) { Index = item.Key }).ToList();
    }
}
