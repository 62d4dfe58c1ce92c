/*
 * Computes the standard reflected CRC-32 (polynomial 0xEDB88320, initial value and final XOR
 * 0xFFFFFFFF) over a byte array from a start index to its end, or over a stream. The constructor
 * builds the 256-entry lookup table once per instance, and each ComputeHash call starts from a
 * fresh running value. ComputeHash returns the four bytes in BitConverter order, reversed when the
 * instance is not little-endian. CalculateCrc32 is the static shortcut that returns the value as a
 * uint.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace JalveLor.NativeAttributes.Helpers;

public class Crc32
{
    internal Crc32(bool isLittleEndian)
    {
        _isLittleEndian = isLittleEndian;
        _checksumTable = new uint[0x100];

        const uint polynomial = 0xEDB88320;
        for (uint index = 0; index < 256; index++)
        {
            var item = index;
            for (var bit = 0; bit < 8; bit++)
                item = ((item & 1) != 0) ? (polynomial ^ (item >> 1)) : (item >> 1);
            _checksumTable[index] = item;
        }
    }

    /// <summary>
    /// For the ASCII bytes of "123456789" this returns 0xCBF43926, and for empty input it returns
    /// 0, because the start value 0xFFFFFFFF is only inverted.
    /// </summary>
    public static uint CalculateCrc32(byte[] data, int startIndex = 0)
    {
        var crc = new Crc32(true);
        return crc.ComputeHashUint(data, startIndex);
    }
    internal byte[] ComputeHash(byte[] data, int startIndex = 0)
    {
        // Only the bytes from startIndex to the end are copied into the stream, so a startIndex
        // equal to the length hashes nothing.
        using var stream = new MemoryStream(data.AsSpan(startIndex).ToArray());
        return ComputeHash(stream);
    }

    internal byte[] ComputeHash(Stream stream)
    {
        var checksum = uint.MaxValue;
        int curByte;
        while ((curByte = stream.ReadByte()) != -1)
            checksum = _checksumTable[(checksum & 0xFF) ^ (byte)curByte] ^ (checksum >> 8);

        var result = BitConverter.GetBytes(~checksum);
        if (!_isLittleEndian)
            Array.Reverse(result);
        return result;
    }

    internal uint ComputeHashUint(byte[] data, int startIndex = 0)
    {
        var bytes = ComputeHash(data, startIndex);
        return BitConverter.ToUInt32(bytes, 0);
    }

    /// <summary>
    /// This is the same reflected polynomial the constructor uses to build the table.
    /// </summary>
    internal const uint Polynomial = 0xEDB88320;

    private readonly uint[] _checksumTable;
    private readonly bool _isLittleEndian;
}
