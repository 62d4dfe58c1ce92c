namespace JalveLor.Robotics.Cloud.MowerClones
{
    /// <summary>
    /// Enumeration on the file format of MowerClone supported by MowerCloneClient.
    /// File format represents the format which both the server and client can understand.
    /// Files, regardless of the file format they are stored on server, can be expected to be converted into this format by MowerCloneClient.
    /// </summary>
    public enum MowerCloneFormat
    {
        /// <summary>
        /// Concise binary object representation file format.
        /// </summary>
        Cbor,

        /// <summary>
        /// Javascript Object Notation (JSON) file format.
        /// </summary>
        Json
    }
}
