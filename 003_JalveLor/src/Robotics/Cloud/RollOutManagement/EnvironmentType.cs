namespace JalveLor.Robotics.Cloud.RollOutManagement;

/// <summary>
/// Represents the type of the environment, and contains all the environments that the software will be installed on.
/// </summary>
public enum EnvironmentType
{
    /// <summary>
    /// Deployment environments a software roll-out targets.
    /// </summary>
    Development,
    Test,
    Production
}
