using JalveLor.Exceptions;

namespace JalveLor.Robotics.MowerInterface.Exceptions;

/// <summary>
/// Both constructor arguments may be null and pass straight to JalveLorException.
/// </summary>
public class ComponentBasePropertyTypeNotSupported : JalveLorException
{
    public ComponentBasePropertyTypeNotSupported(string? message = null, Exception? innerException = null) : base(message, innerException)
    {
    }
}
