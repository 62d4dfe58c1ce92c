/*
 * Explicit detector states 0 to 8; Unknown is 8 rather than 0, so default(HeatDetectorState) is
 * Idle.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum HeatDetectorState
    {
        Idle = 0,
        StartupWait = 1,
        EvaluateHistory = 2,
        Active = 3,
        RunningTest = 4,
        RunningVoltageTest = 5,
        ResistanceDetected = 6,
        HighTemperatureDetected = 7,
        Unknown = 8
    }
}
