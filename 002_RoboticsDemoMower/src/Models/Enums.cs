/*
 * Value sets for mower state: alarms, FOTA progress, login levels, node names and power modes. The
 * file also declares an interface for converting a value to a RALRETRA type.
 */
namespace Robotics.DemoMower.Models;

public enum AlarmStatus
{
    Idle = 0,
    PendingAlarm = 1,
    AlarmActive = 2,
    AlarmDisabled = 3,
    AlarmEnabled = 4
}

/// <summary>
/// Backed by byte, so values are limited to 0 through 255.
/// </summary>
public enum FotaState : byte
{
    Disabled = 0,
    Idle = 1,
    TransferringSw = 2,
    TransferPaused = 3,
    SwReadyForInstallation = 4,
    InstallingSwOnTheSystem = 5,
    InstallationIsPendingWillBeInstalledWhenSuitable = 6,
}

/// <summary>
/// Returns object, so callers must know the concrete RALRETRA type.
/// </summary>
public interface IRalretraTypeConvertible
{
    object ConvertToRalretraType();
}

public enum LoginLevel : byte
{
    None = 0,
    Operator = 1,
    Service = 2,
    Advanced = 3,
}

/// <summary>
/// Unknown is 0, so a default NodeName value is Unknown.
/// </summary>
public enum NodeName
{
    Unknown = 0,
    Main = 1,
    Magnetic3DSensor_FL = 2,
    Magnetic3DSensor_FR = 3,
    Magnetic3DSensor_RL = 4,
    Magnetic3DSensor_RR = 5,
    Magnetic3DSensor_W = 6,
    ComBoard = 7,
    MotorControl_F = 8,
    MotorControl_R = 9,
    BLEPeripheral = 10,
    LoopReceiver_R = 11,
    LoopReceiver_F = 12,
    Ultrasonic = 13,
    BMS = 14,
    MotorControl = 15,
    Magnetic3DSensor = 16,
    AccessoryHub = 17,
    Radar = 18,
    WifiBle = 19,
    RTKMower = 20
}

public enum PowerMode
{
    PowerUp = 0,
    Active = 1,
    Standby = 2,
    ShutDown = 3,
    StandbyInitiated = 4,
    ShutDownInitiated = 5,
}
