namespace JalveLor.Wheeled.BeldedorBusTranseiver
{
    /// <summary>
    /// Send status is yet another impractical, and oddly specific enum that does not belong in
    /// the netcore version.
    /// </summary>
    public enum SendStatus
    {
        /// <summary>
        /// None is the zero default and means nothing has been sent yet.
        /// </summary>
        None, 
        Ok,
        Failed,
        Timeout, 
        /// <summary>
        /// The two exception values keep I/O errors apart from all other exceptions.
        /// </summary>
        IOException, 
        AnyException
    }
}
