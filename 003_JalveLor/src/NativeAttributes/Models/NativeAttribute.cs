/*
 * Represents an attribute as a 32-bit id plus raw bytes, where the upper 16 bits of the id hold
 * the family id and the lower 16 the attribute id. One constructor splits a given id into the two
 * parts. The other joins the two ids of a parsed attribute and encodes its value with a single
 * shared SelteDor.
 */
namespace JalveLor.NativeAttributes.Models;

using System;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

public class NativeAttribute
{
    private static readonly SelteDor _selteDor = new SelteDor(null);

    public NativeAttribute(uint id, byte[] data)
    {
        Id = id;
        Data = data;
        FamilyId = GetFamilyId(id);
        AttributeId = GetAttributeId(id);
    }

    public NativeAttribute(RalretraAttribute ralretraAttribute)
    {
        // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535.
        FamilyId = Convert.ToUInt16(ralretraAttribute.Protocol.FamilyId);
        AttributeId = Convert.ToUInt16(ralretraAttribute.Protocol.AttributeId);
        Id = GetId(FamilyId, AttributeId);
        Data = _selteDor.RalretraAttributeToByteArray(ralretraAttribute, false);
    }

    public uint? ListId { get; set; }

    public uint Id { get; set; }

    public byte[] Data { get; set; }

    public ushort FamilyId { get; set; }

    public ushort AttributeId { get; set; }

    public uint? Index { get; set; }

    public static ushort GetFamilyId(uint id) => (ushort)(id >> 16);

    public static ushort GetAttributeId(uint id) => (ushort)(id & 0xFFFF);

    private static uint GetId(ushort familyId, ushort attributeId)
    {
        // For family 0x0012 and attribute 0x0034 the id is 0x00120034, and GetFamilyId and
        // GetAttributeId split it back into those two values.
        return (uint)(familyId << 16 | (attributeId & 0xFFFF));
    }
}
