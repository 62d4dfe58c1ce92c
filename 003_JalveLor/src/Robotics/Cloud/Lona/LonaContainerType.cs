namespace JalveLor.Robotics.Cloud.Lona;

/// <summary>
/// Represents the type of container.
/// </summary>
public enum LonaContainerType
{
    /// <summary>
    /// The storage container used by the cloud file system calls.
    /// </summary>
    MowerFiles,
    LonaOutput
}
