namespace JalveLor.Robotics.Enumerations;

/// <summary>
/// Generation hardware
/// </summary>
public enum Generation
{
    /// <summary>
    /// Hardware generations.
    /// </summary>
    G3,
    G4
}
