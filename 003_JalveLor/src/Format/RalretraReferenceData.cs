/*
 * Builds reference data from a CBOR object: the two package version strings and a node table keyed
 * by each entry's "ni" value. Data is not filled here.
 */
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor.ObjectModel;

namespace JalveLor.Format;

public class RalretraReferenceData
{
    public string? SoftwarePackageVersion { get; set; }
    public string? ConfigPackageVersion { get; set; }
    public IReadOnlyDictionary<int, RalretraReferenceNode>? Nodes { get; set; }
    public IReadOnlyList<RalretraSampleItem>? Data { get; set; }
    public static RalretraReferenceData CreateBaseObject(CborObject cborObject)
    {
        var retVal = new RalretraReferenceData
        {
            SoftwarePackageVersion = cborObject.ValueOrDefault<string>("swPkgVersion", null),
            ConfigPackageVersion = cborObject.ValueOrDefault<string>("cfgPkgVersion", null)
        };

        // Nodes stays null when the object has no "nodes" key; the value must be an array of
        // objects, or the cast throws.
        if (cborObject.TryGetValue("nodes", out var nodes))
        {
            var dict = new Dictionary<int, RalretraReferenceNode>();
            foreach (var item in ((CborArray)nodes).Cast<CborObject>())
            {
                var index = item.ValueOrDefault("ni", 0);
                var node = new RalretraReferenceNode
                {
                    Type = item.ValueOrDefault("type", 0),
                    Name = item.ValueOrDefault<string>("name", null),
                    RalretraVersion = item.ValueOrDefault<string>("swVersionString", null)
                };
                // A missing "ni" counts as 0, and a repeated index makes Dictionary.Add throw, as
                // two entries without "ni" would.
                dict.Add(index, node);
            }

            retVal.Nodes = dict;
        }

        return retVal;
    }
}
