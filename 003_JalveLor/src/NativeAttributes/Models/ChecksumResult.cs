/*
 * Result carrying a uint checksum, with ToByteArray giving its four bytes in machine byte order.
 */
namespace JalveLor.NativeAttributes.Models;

using System;

public class ChecksumResult : BaseResult
{
    public uint Checksum { get; set; }

    public byte[] ToByteArray() => BitConverter.GetBytes(Checksum);
}
