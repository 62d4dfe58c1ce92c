/*
 * Plain holder for a list of attributes together with a software version, a CRC-32 value and a
 * length; nothing here computes or checks those values.
 */
using System.Collections.Generic;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Models;

public class RalretraCborSnapshot
{
    public List<RalretraAttribute> Items { get; set; }
    public string SoftwareVersion { get; set; }
    public uint Crc32 { get; set; }
    public uint Length { get; set; }
}
