using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G3.Components;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// The G3 ultrasonic sensor answers the same Ultrasonic commands as the older G4 path on the
/// mower's only node (left and right sensors, no per-index raw commands), so it is the G4 sensor
/// without nodes; its board info is read the G3 way.
/// </summary>
public class UltraSonicSensor : G4.UltrasonicSensor, IUltrasonicSensor
{
    public UltraSonicSensor(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter)
        : base(sendHelper, null, null, cacheEnabled, expiresAfter,
            new Dictionary<UltrasonicSensorPosition, int> { { UltrasonicSensorPosition.Right, 0 }, { UltrasonicSensorPosition.Left, 1 } })
    {
        ComponentInfo = new UltrasonicComponent(sendHelper, cacheEnabled, expiresAfter);
    }

    public new IComponentInfo ComponentInfo { get; }
}
