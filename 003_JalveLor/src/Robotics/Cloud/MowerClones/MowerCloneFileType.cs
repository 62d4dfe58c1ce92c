namespace JalveLor.Robotics.Cloud.MowerClones
{
    /// <summary>
    /// Enumeration indicating the file type of the m-clone.
    /// </summary>
    public enum MowerCloneFileType
    {
        /// <summary>
        /// Unknown file type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Current site file type. Refered to as "site_data_snapshot.cbor" before.
        /// </summary>
        CurrentSite,

        /// <summary>
        /// Site Library file type. Refered to as "site_library.cbor" before.
        /// </summary>
        Sites,

        /// <summary>
        /// Mower has .RALRETRA format
        /// </summary>
        MowerApi
    }
}
