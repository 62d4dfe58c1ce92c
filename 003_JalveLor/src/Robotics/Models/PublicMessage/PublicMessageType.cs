namespace JalveLor.Robotics.Models.PublicMessage
{
    /// <summary>
    /// Public message types
    /// </summary>
    public enum PublicMessageType
    {
        /// <summary>
        /// Public message categories; Unknown is the default.
        /// </summary>
        Unknown,
        Error, 
        Test
    }
}
