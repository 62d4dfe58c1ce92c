namespace JalveLor.Robotics.Cloud.ProxyInCloud;

/// <summary>
/// Specifies connection modes.
/// </summary>
public enum ProxyInCloudConnectionMode
{
    /// <summary>
    /// Default mode. Using this mode should be avoided as it will be removed in the future.
    /// </summary>
    [Obsolete]
    Default,

    /// <summary>
    /// Json-based payload with chunked uploads for returned data and proper retries.
    /// Designed for compatibility with AWS event triggers to minimize cost.
    /// </summary>
    JsonV2,

    /// <summary>
    /// Json-based payload using the ProxyInCloudConnectionSignal per request.
    /// Supports larger payloads for Photo support.
    /// </summary>
    JsonV3,

    /// <summary>
    /// Json-based payload with chunked uploads for returned data and proper retries.
    /// Legacy name may become obsolete.
    /// </summary>
    [Obsolete("Use JsonV2 instead")]
    Extended = JsonV2,
}

/// <summary>
/// Specifies status codes for communication, parsed by the proxy server.
/// </summary>
public enum ProxyInCloudStatusCode : byte
{
    /// <summary>
    /// Error and Ok describe the exchange itself; the codes from ExpiredToken onward report token
    /// or mower access problems back to the library.
    /// </summary>
    Error             = 0, //indicating that something went wrong in the communication but a response is given
    /// <summary>
    /// Declared as byte because the status travels as a single byte in the protocol.
    /// </summary>
    Ok                = 1, // codes from ok and down are responses to the maintainer library and not to the actual connected mower (ProxyInCloud has all information from mower)
    /// <summary>
    /// Codes 2 and 3 reject the token and codes 4 to 7 reject the mower; none of them is a mower
    /// response.
    /// </summary>
    ExpiredToken      = 2,
    InvalidToken      = 3,
    InvalidSerialNumber = 4,
    MowerNotFound     = 5,
    MowerBusy         = 6,
    MowerAccessDenied = 7
}
