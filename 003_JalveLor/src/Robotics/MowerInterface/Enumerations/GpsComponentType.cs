namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// MBD 3.2 
    /// GpsTypeComBoard should return "ComBoard"
    /// GpsTypeMobileRtk should return "GpsBoard"
    /// </summary>
    public enum GpsComponentType
    {
        /// <summary>
        /// Unknown is 0, so it is the default for an unset field.
        /// </summary>
        Unknown,
        ComBoard,
        GpsBoard
    }
}
