/*
 * Defines an exception type that passes an optional message and inner cause straight to the base
 * Exception constructors.
 */
using System;

namespace JalveLor.Linking;

[Serializable]
public class DeviceNodeException : Exception
{
    public DeviceNodeException()
    {

    }

    public DeviceNodeException(string message) : base(message)
    {
    }

    public DeviceNodeException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
