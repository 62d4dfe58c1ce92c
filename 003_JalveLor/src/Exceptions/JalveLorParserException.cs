using System;

namespace JalveLor.Exceptions;

/// <summary>
/// Raised when a parser fails to parse the given input.
/// </summary>
public class JalveLorParserException : JalveLorException
{
    public JalveLorParserException(string msg) : base(msg)
    {
    }
    
    /// <summary>
    /// Keeps the error that broke parsing as InnerException, so its original stack trace survives.
    /// </summary>
    public JalveLorParserException(string msg, Exception innerException) : base(msg, innerException)
    {
    }
}
