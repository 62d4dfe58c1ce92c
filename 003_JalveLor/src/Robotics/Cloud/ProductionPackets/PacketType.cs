namespace JalveLor.Robotics.Cloud.ProductionPackets;

/// <summary>
/// Represents the type of the packet.
/// </summary>
public enum PacketType
{
    /// <summary>
    /// Which kind of production packet this is.
    /// </summary>
    AmProduction,
    QaStation
}
