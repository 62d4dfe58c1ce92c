namespace JalveLor.Robotics.Diagnostics;

/// <summary>
/// Enum values and descriptions must match what is in the RALRETRA file
/// </summary>
public enum NodeType
{
    /// <summary>
    /// Numeric values must match the RALRETRA file, so existing numbers must never change or be reused;
    /// add new nodes with the next free number.
    /// </summary>
    MowerOutLine = 0,
    LoopFrontLeft = 1,
    LoopFrontRight = 2,
    LoopFrontCenter = 3,
    LoopRearLeft = 4,
    LoopRearRight = 5,
    LoopRearCenter = 6,
    UltrasonicControl = 7,
    UltrasonicFrontLeft = 8,
    UltrasonicFrontCenterLeft = 9,
    UltrasonicFrontRight = 10,
    UltrasonicFrontCenterRight = 11,
    Magnetic3DSensorFrontCenter = 12,
    Magnetic3DSensorFrontLeft = 13,
    Magnetic3DSensorFrontRight = 14,
    Magnetic3DSensorRearLeft = 15,
    Magnetic3DSensorRearRight = 16,
    Magnetic3DSensorFold = 17,
    Magnetic3DSensorWaist = 18,
    CouplingBoardFront = 19,
    CuttingMotorLeft = 20,
    CuttingMotorCenter = 21,
    CuttingMotorRight = 22,
    CuttingMotorRear = 23,
    CuttingMotorControlLeft = 24,
    CuttingMotorControlCenter = 25,
    CuttingMotorControlRight = 26,
    HeightMotor = 27,
    HeightMotorLeft = 28,
    HeightMotorRight = 29,
    BrushMotorLeft = 30,
    BrushMotorRight = 31,
    ControlBoard = 32,
    BMS = 33,
    Application = 34,
    Main = 35,
    HMI = 36,
    CBT = 37,
    GNSS = 38,
    WheelMotorFrontLeft = 39,
    WheelMotorFrontRight = 40,
    WheelMotorRearLeft = 41,
    WheelMotorRearRight = 42,
    MotorControl = 43,
    MotorControlFront = 44,
    MotorControlRear = 45,
    Radio = 46,
    BLEPeripheral = 47,
    BLECentral = 48,
    WheelBrushControl = 49,
    ChargingStation = 50,
    Radar = 51,
    AccessoryHub = 52,
    WifiBle = 53,
    ChargingStationMagnetic3DSensor = 54,
    ChargingStationWifiBle = 55
}
