namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Gives the outcome of a request.
    /// </summary>
    public enum ResponseResult
    {
        Ok, 
        Error, 
        Undefined, 
        Empty, 
        /// <summary>
        /// Used when no response arrived before the timeout, and it can be used as a SafeSend
        /// retryOn value.
        /// </summary>
        Timeout,
        /// <summary>
        /// The device refused the request for the current login level.
        /// </summary>
        AccessDenied
    }
}
