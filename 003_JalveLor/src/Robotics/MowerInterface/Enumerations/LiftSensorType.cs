namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Used to signal measurement erors for available lift sensors.
    /// </summary>
    public enum LiftSensorType
    {
        /// <summary>
        /// Implicit values from 0, one per sensor.
        /// </summary>
        LiftSensorA,
        LiftSensorB,
        LiftSensorC,
        LiftSensorD
    }
}
