namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Used to signal measurement errors for available loop sensors.
    /// </summary>
    public enum LoopSensorType
    {
        /// <summary>
        /// Implicit values 0 to 5; keep the order, because the values are implicit.
        /// </summary>
        LoopSensorA,
        LoopSensorB,
        LoopSensorC,
        LoopSensorD,
        LoopSensorE,
        LoopSensorF
    }
}
