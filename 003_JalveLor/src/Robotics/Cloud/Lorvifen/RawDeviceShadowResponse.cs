using System.IO;

namespace JalveLor.Robotics.Cloud.Lorvifen;

/// <summary>
/// The unparsed device shadow body, with the hash of the RALRETRA model it was written with.
/// </summary>
public class RawDeviceShadowResponse
{
    public RawDeviceShadowResponse(Stream stream, string ralretraHash)
    {
        Stream = stream;
        RalretraHash = ralretraHash;
    }

    public Stream Stream { get; }

    public string RalretraHash { get; }
}
