using JalveLor.Exceptions;

namespace JalveLor.Robotics.MowerInterface.Exceptions;

/// <summary>
/// A node asked for by name is not among the mower's nodes.
/// </summary>
public class MissingNodeException : JalveLorException
{
    public MissingNodeException(string message) : base(message)
    {
    }
}
