namespace JalveLor.Robotics.Models;

/// <summary>
/// Indicates to which mower board a firmware is destined.
/// </summary>
public enum BoardType
{
    /// <summary>
    /// Unknown is the default when the target board cannot be determined.
    /// </summary>
    Unknown,
    MainBoard,
    ComBoard,
    MmiBoard,
    UltraSonicBoard,
    ChargingStationBoard
}
