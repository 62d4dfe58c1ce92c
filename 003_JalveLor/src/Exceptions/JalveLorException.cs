/*
 * Base exception type that most JalveLor exception classes derive from; its constructors pass the
 * message and inner exception straight to Exception.
 */
using System;

namespace JalveLor.Exceptions;

/// <summary>
/// Base Exception class for JalveLor.Exceptions
/// </summary>
public class JalveLorException : Exception
{
    public JalveLorException()
    {
    }

    public JalveLorException(string msg) : base(msg)
    {
    }

    public JalveLorException(string msg, Exception innerException) : base(msg, innerException)
    {
    }
}
