namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Specific state of 0x1027 "s" command (cutting disk motor balanced state)
    /// </summary>
    public enum BladeMotorBalanced
    {
        /// <summary>
        /// Explicit values; NotAvailable is 2, so a zero value reads as NotBalanced.
        /// </summary>
        NotBalanced = 0,

        Balanced = 1,

        NotAvailable = 2
    }
}
