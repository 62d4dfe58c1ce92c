/*
 * Describes a node by type id and name, with an optional parent link and traceback id. Only the
 * name can change after construction. ToString gives "Name:TypeId", for example "pump:7".
 */
using System;

namespace JalveLor.Linking;

public class NodeDescriptor
{
    public NodeDescriptor(int typeId, string name, ILinkable parent = null, UInt32 tracebackId = 0)
    {
        TypeId = typeId;
        Name = name;
        ParentLink = parent;
        TracebackId = tracebackId;
    }

    public int TypeId { get; }
    public string Name { get; set; }
    public ILinkable ParentLink { get; }
    public UInt32 TracebackId { get; }

    public override string ToString()
    {
        return $"{Name}:{TypeId}";
    }
}
