namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// Answer to a fingerprint comparison: whether the given fingerprint matches the stored one.
/// </summary>
public class CompareFingerprintModel
{
    public bool IsMatch { get; set; }
}
