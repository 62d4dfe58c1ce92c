namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// The configuration a machine is signed for: which machine (serial number and fingerprint) and
/// the model data the profile carries.
/// </summary>
public class ConfigProfile
{
    public int SerialNumber { get; set; }

    public MachineFingerprint Fingerprint { get; set; }

    public string Model { get; set; }
}
