namespace JalveLor.Robotics.Map;

/// <summary>
/// Represents a map layers type
/// Can be used to denote what information is stored.
/// </summary>
public enum MapLayerType
{
    /// <summary>
    /// The kind of data a map layer holds.
    /// </summary>
    Grass,
    Paint,
    GuideWire,
    ChargingStation,
    PrioritizedPoints,
    LeastMowedPosition
}
