namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Values are explicit codes; a new system needs the next unused number.
    /// </summary>
    public enum GnssType
    {
        // ReSharper disable InconsistentNaming
        Gps = 0,
        Sbas = 1,
        Galileo = 2,
        Beidou = 3,
        Imes = 4,
        Qzss = 5,
        Glonass = 6,
        NavIc = 7,
        // ReSharper restore InconsistentNaming
    }
}
