using JalveLor.Exceptions;

namespace JalveLor.Robotics.Map.Exceptions;

[Serializable]
public class MapParseException : JalveLorException
{
    /// <summary>
    /// Offers the three usual exception constructors, each forwarding to JalveLorException.
    /// </summary>
    public MapParseException()
    {
    }

    public MapParseException(string? message) : base(message)
    {
    }

    public MapParseException(string? message, Exception? innerException) : base(message, innerException)
    {
    }
    
}
