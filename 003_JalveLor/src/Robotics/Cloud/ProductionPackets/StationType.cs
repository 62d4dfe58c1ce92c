namespace JalveLor.Robotics.Cloud.ProductionPackets;

/// <summary>
/// Represents the type of the station.
/// <remarks>Be careful when adding new stations. New stations should be appended to the end of the enumeration to preserve the order and avoid breaking changes.</remarks>
/// </summary>
public enum StationType
{
    /// <summary>
    /// Values are stored by position; append new stations at the end.
    /// </summary>
    Audit,
    Rework,
    QA,
    Production,
    Programming,
    ReworkProgramming
}
