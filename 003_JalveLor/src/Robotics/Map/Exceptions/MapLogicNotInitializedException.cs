/*
 * Exception derived from JalveLorException; its optional message and inner exception go to the
 * base.
 */
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Map.Exceptions;

public class MapLogicNotInitializedException : JalveLorException
{
    public MapLogicNotInitializedException(string? message = null, Exception? innerException = null) : base(message, innerException)
    {
    }
}
