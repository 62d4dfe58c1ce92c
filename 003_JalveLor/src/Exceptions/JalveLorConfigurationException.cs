using System;

namespace JalveLor.Exceptions;

/// <summary>
/// Raised when JalveLor is misconfigured.
/// </summary>
public class JalveLorConfigurationException : JalveLorException
{
    /// <summary>
    /// There is no parameterless constructor, so every configuration error carries a message.
    /// </summary>
    public JalveLorConfigurationException(string msg) : base(msg)
    {
    }

    public JalveLorConfigurationException(string msg, Exception innerException) : base(msg, innerException)
    {
    }
}
