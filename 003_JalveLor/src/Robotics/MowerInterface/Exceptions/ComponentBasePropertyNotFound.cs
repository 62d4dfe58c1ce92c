using JalveLor.Exceptions;

namespace JalveLor.Robotics.MowerInterface.Exceptions;

/// <summary>
/// Message and inner exception are both optional and pass straight to JalveLorException.
/// </summary>
public class ComponentBasePropertyNotFound : JalveLorException
{
    public ComponentBasePropertyNotFound(string? message = null, Exception? innerException = null) : base(message, innerException)
    {
    }
}
