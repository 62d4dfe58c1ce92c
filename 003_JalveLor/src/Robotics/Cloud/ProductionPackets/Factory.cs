namespace JalveLor.Robotics.Cloud.ProductionPackets;

/// <summary>
/// Represents the different factories.
/// <remarks>Be careful when adding new factories. New items should be appended to the end of the enumeration to preserve the order and avoid breaking changes.</remarks>
/// </summary>
public enum Factory
{
    /// <summary>
    /// Values are stored by position, so existing entries must keep their order.
    /// </summary>
    Aycliffe,
    Vrbno,
    Landelio
}
