namespace JalveLor.Robotics.Cloud.MowerClones
{
    /// <summary>
    /// Enum value must be synced with the server
    /// </summary>
    public enum MapType
    {
        /// <summary>
        /// The user might have site map file generated from app.
        /// </summary>
        SiteMap,

        /// <summary>
        /// Generated from dropping pin or draw a line etc, build our own site map.
        /// </summary>
        GeneratedMap,
        
        /// <summary>
        /// A map built from zones.
        /// </summary>
        ZoneMap
    }
}
