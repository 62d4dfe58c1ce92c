namespace JalveLor.Robotics.Cloud.Fota.Models;

/// <summary>
/// Represents the environment of Fota
/// </summary>
public enum FotaEnvironment
{
    /// <summary>
    /// Fota environment live
    /// </summary>
    Live,

    /// <summary>
    /// Fota environment test
    /// </summary>
    Test,

    /// <summary>
    /// Fota environment development
    /// </summary>
    Dev
}
