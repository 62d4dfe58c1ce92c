using System;

namespace JalveLor.Exceptions;

/// <summary>
/// Raised when the desired bundle can not be opened.
/// </summary>
public class FailedToOpenBundleException : JalveLorException
{
    /// <summary>
    /// The only constructor takes a cause, so each instance wraps the error that stopped the bundle
    /// from opening.
    /// </summary>
    public FailedToOpenBundleException(string msg, Exception innerException) : base(msg, innerException)
    {
    }
}
