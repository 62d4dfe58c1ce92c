namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Used to signal measurement errors for available collision sensors.
    /// </summary>
    public enum CollisionSensorType
    {
        /// <summary>
        /// Implicit values 0 to 3, one per sensor.
        /// </summary>
        CollisionSensorA,
        CollisionSensorB,
        CollisionSensorC,
        CollisionSensorD
    }
}
