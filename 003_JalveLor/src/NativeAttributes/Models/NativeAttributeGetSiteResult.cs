/*
 * Snapshot result extended with a success flag, error text and whether its CRC32 checked out.
 */
namespace JalveLor.NativeAttributes.Models;

public class NativeAttributeGetSiteResult : RalretraCborSnapshot
{
    public bool Success { get; set; }
    
    public string Error { get; set; }

    public bool Crc32Valid { get; set; }
}
