namespace Robotics.DemoMower.Protocol;

/// <summary>
/// Payload protocols a link can be set to with LinkManager.SetProtocol.
/// </summary>
public enum Protocol : byte
{
    AlignBlePacketized,
}
