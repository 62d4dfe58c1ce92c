using System;

namespace JalveLor.Robotics.MowerInterface.G3.Components;

/// <summary>
/// Ultrasonic board info; only supplies the message and response keys to ComponentBoardBase.
/// </summary>
public class UltrasonicComponent(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : ComponentBoardBase(
    sendHelper, cacheEnabled, expiresAfter,
    "DeviceInformation.GetUltrasonicInformation()",
    "USBoardPCBASerialNo", "USBoardType", "USBoardProdTime", "USSwVer", "USSwType", "USBootSwVer", "USBootSwType");
