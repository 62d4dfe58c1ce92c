using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Interface to be implemented by objects that manage
/// </summary>
public interface IErrorMessageHandler
{
    /// <summary>
    ///     Gets the messages.
    /// </summary>
    /// <returns>The messages.</returns>
    public Task<IEnumerable<MowerMessage>> GetMessages(CancellationToken cancellationToken);

    /// <summary>
    ///     Gets the message.
    /// </summary>
    /// <returns>The message.</returns>
    /// <param name="index">Index.</param>
    public Task<MowerMessage> GetMessage(uint index);

    /// <summary>
    ///     Clears the messages.
    /// </summary>
    /// <returns>true if operation succeeded.</returns>
    public Task<bool> ClearMessages();

    /// <summary>
    ///     Determines whether the mower has any warning or info messages or not.
    /// </summary>
    /// <returns><c>true</c> if the mower has messages; otherwise, <c>false</c>.</returns>
    public Task<bool> HasMessages();
}
