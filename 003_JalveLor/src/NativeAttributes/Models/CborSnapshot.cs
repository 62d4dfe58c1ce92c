/*
 * Holds a CBOR snapshot made of a software version string, a CRC32, a length and an attribute
 * list, and converts it to and from bytes. Parse deserializes with Dahomey.Cbor, rejects data with
 * no attribute list and, when asked, recomputes the CRC32 to compare with the stored one.
 * CreateFromAttributes packs nested attributes, converts each one to a NativeAttribute and hands
 * them to CreateFromNativeAttributes. That method encodes only the attribute list and records its
 * length and CRC32. Parse hashes the last Length bytes of whatever buffer it gets, so the check
 * matches only when the encoded attribute list ends that buffer.
 */
#nullable enable

using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Format;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Models;

public class CborSnapshot : IDynamicModel
{
    [CborProperty("swVersionString")]
    public string SoftwareVersion { get; set; }

    /// <summary>
    /// Compared in Parse with the CRC32 of the trailing Length bytes when checkCrc is set.
    /// </summary>
    [CborProperty("crc32")]
    public uint Crc32 { get; set; }

    /// <summary>
    /// Byte count of the encoded attribute list, which picks how many trailing bytes
    /// GetCrc32ForCborSnapshot hashes.
    /// </summary>
    [CborProperty("length")]
    public uint Length { get; set; }

    [CborProperty("attributes")]
    public NativeAttributesListModel AttributesModel { get; set; }

    [Obsolete("Use synchronous method instead")]
    public static Task<CborSnapshot> ParseAsync(byte[] data, bool checkCrc = true)
    {
        // Parse runs before the task is built, so its exceptions reach the caller at once rather
        // than being stored in the returned task.
        return Task.FromResult(Parse(data, checkCrc));
    }

    /// <summary>
    /// Throws JalveLorCborConversionException when the attribute list is absent or, with checkCrc
    /// set, when the stored CRC32 does not match the one computed from data.
    /// </summary>
    public static CborSnapshot Parse(byte[] data, bool checkCrc = true)
    {
        // An absent "attributes" key leaves AttributesModel null, and the check below turns that
        // into a conversion exception.
        var cborSnapshot = Cbor.Deserialize<CborSnapshot>(data);
        if (cborSnapshot.AttributesModel is null)
        {
            throw new JalveLorCborConversionException("Failed to parse data as a CborSnapshot");
        }

        if (checkCrc)
        {
            // Only the trailing Length bytes of the full input are hashed, not the whole buffer.
            var calculatedCrc32 = GetCrc32ForCborSnapshot(data, cborSnapshot.Length);
            if (calculatedCrc32 != cborSnapshot.Crc32)
            {
                throw new JalveLorCborConversionException($"Invalid CRC32 expected: {calculatedCrc32}, actual: {cborSnapshot.Crc32}");
            }
        }

        return cborSnapshot;
    }

    public static CborSnapshot CreateFromAttributes(IEnumerable<RalretraAttribute> attributes, RalretraModel ralretraModel, AttributeFormatDelegate? getAttributeFormat = null)
    {
        // SelteDor is built with a null argument and used here only for packing and converting
        // attributes.
        var seltedor = new SelteDor(null);
        attributes = NativeAttributesHandler.PackNestedAttributes(attributes, ralretraModel, seltedor, getAttributeFormat);

        // Select is lazy, so each attribute is converted only when the sequence is enumerated
        // further on.
        var nativeAttributes = attributes.Select(a => NativeAttributeConverter.ConvertToNativeAttribute(a, seltedor));
        return CreateFromNativeAttributes(ralretraModel.Version, nativeAttributes);
    }

    public static CborSnapshot CreateFromNativeAttributes(string softwareVersion, IEnumerable<NativeAttribute> nativeAttributes)
    {
        var model = new NativeAttributesListModel(nativeAttributes);
        // The CRC and length cover the attribute list alone, so setting the version, CRC and
        // length fields afterwards does not change them.
        var encodedBytes = CborDahomeyDecoder.Serialize(model);
        var calculatedCrc32 = GetCrc32ForCborSnapshot(encodedBytes, (uint)encodedBytes.Length);
        var encodedModel = new CborSnapshot
        {
            SoftwareVersion = softwareVersion,
            AttributesModel = model,
            Length = (uint)encodedBytes.Length,
            Crc32 = calculatedCrc32,
        };
        return encodedModel;
    }

    public byte[] Serialize()
    {
        return CborDahomeyDecoder.Serialize(this);
    }

    /// <summary>
    /// AttributesModel must be non-null here; a snapshot returned by Parse always has one.
    /// </summary>
    public dynamic AsDynamic(bool verbose = false)
    {
        return new
        {
            SoftwareVersion,
            Crc32,
            Length,
            Attribtes = AttributesModel.AsDynamic(verbose)
        };
    }

    /// <summary>
    /// Hashes the last length bytes, from data.Length - length to the end, so a length of 40 on a
    /// 100-byte buffer covers its last 40 bytes; a length larger than the buffer gives a negative
    /// start index.
    /// </summary>
    internal static uint GetCrc32ForCborSnapshot(byte[] data, uint length)
    {
        var crc32 = new Crc32(true);
        return crc32.ComputeHashUint(data, data.Length - (int)length);
    }

    /// <summary>
    /// Returns false instead of throwing, with the CRC check always on; a snapshot that parses but
    /// has an empty version or a zero length is also refused.
    /// </summary>
    internal static bool TryParseCborSnapshot(byte[] data, out CborSnapshot? cborSnapshot)
    {
        try
        {
            cborSnapshot = Parse(data);
            if (string.IsNullOrEmpty(cborSnapshot.SoftwareVersion) || cborSnapshot.Length == 0)
            {
                cborSnapshot = null;
                return false;
            }
        }
        catch (Exception)
        {
            cborSnapshot = null;
            return false;
        }
        return true;
    }
}
