using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// Identifies one machine by the unique ids of its nodes, as the service reads it back in
/// <see cref="ReadMachineFingerprintModel"/>.
/// </summary>
public class MachineFingerprint
{
    public List<string> UniqueNodeIds { get; set; }
}
