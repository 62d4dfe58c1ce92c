/*
 * Exposes the same CRC-32 as Crc32 through the .NET HashAlgorithm interface, so it can be fed one
 * block or many. The running value lives in _result: Initialize resets it, HashCore folds in each
 * block, and HashFinal returns its complement in BitConverter byte order without any reversal.
 */
using System;
using System.Text;

namespace JalveLor.NativeAttributes.Helpers;

public class RoboticsCrc32HashAlgorithm : System.Security.Cryptography.HashAlgorithm
{
    private readonly uint[] _checksumTable;
    private uint _result = 0xffffffff;

    public RoboticsCrc32HashAlgorithm()
    {
        _checksumTable = new uint[0x100];

        // 3988292384 is 0xEDB88320 written in decimal, the same polynomial Crc32 uses.
        const uint polynomial = 3988292384;
        uint i;

        for (i = 0; i < 256; i++)
        {
            uint item = i;
            for (int j = 0; j < 8; j++)
                item = ((item & 1) != 0) ? (polynomial ^ item >> 1) : (item >> 1);
            _checksumTable[i] = item;
        }
    }

    public override void Initialize()
    {
        _result = 0xffffffff;
    }

    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        // The range slice copies just the requested window, so bytes outside
        // ibStart..ibStart+cbSize never reach the checksum.
        var bytesToHash = array[ibStart..(ibStart + cbSize)];

        foreach (byte b in bytesToHash)
        {
            _result = _checksumTable[(_result & 0xFF) ^ b] ^ (_result >> 8);
        }
    }

    protected override byte[] HashFinal()
    {
        return BitConverter.GetBytes(~_result);
    }
}
