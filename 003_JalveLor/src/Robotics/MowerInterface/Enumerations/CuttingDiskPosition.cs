namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    /// <summary>
    /// Represents the name for individual disk on the mower.
    /// </summary>
    public enum CuttingDiskPosition
    {
        /// <summary>
        /// Left, Center and Right come first, with values 0 to 2.
        /// </summary>
        Left,
        Center,
        Right,

        /// <summary>
        /// Cutting deck is Multi-channel, Multi-disk.
        /// </summary>
        Front,

        /// <summary>
        /// Cutting deck is Multi-channel, Multi-disk.
        /// </summary>
        Rear,
    }
}
