using System.Collections.Generic;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lorvifen;

/// <summary>
/// The last reported attributes of a device, parsed through its RALRETRA model.
/// </summary>
public class DeviceShadow
{
    public DeviceShadow(RalretraAttribute[] attributes)
    {
        Attributes = attributes;
    }

    public IReadOnlyCollection<RalretraAttribute> Attributes { get; }
}
