/*
 * Describes one node as decoded from the CBOR keys "ni", "name", "type" and "swVersionString".
 * AsDynamic renames these to index, name, type and software_version, and Name and SoftwareVersion
 * may be null.
 */
using System;
using Dahomey.Cbor.Attributes;

namespace JalveLor.NativeAttributes.Models;

public class Node : IDynamicModel
{
    [CborProperty("ni")]
    public uint Index { get; set; }

    [CborProperty("name")]
    public string? Name { get; set; }

    [CborProperty("type")]
    public uint Type { get; set; }

    [CborProperty("swVersionString")]
    public string? SoftwareVersion { get; set; }

    public object AsDynamic(bool verbose = false)
    {
        return new
        {
            
            index = Index,
            name = Name,
            type = Type,
            software_version = SoftwareVersion,
        };
    }
}
