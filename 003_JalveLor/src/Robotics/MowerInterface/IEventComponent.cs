namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Provides a singular callback function, for when an event is received for this node
/// </summary>
public interface IEventComponent
{
    /// <summary>
    ///     Method that is called when an event is received. Both this method and the ISignalReceiver, will be called should
    ///     an Event be received
    /// </summary>
    /// <param name="family">The object identifier for the event</param>
    /// <param name="command">The event that was received</param>
    /// <param name="e">
    ///     Any data that the event contained, note that this response object will already have undergone formatting, so that
    ///     every CamelCase property not otherwise spelled out in comments are added to the base object.
    /// </param>
    public void HandleEvent(string family, string command, IResponse e = null);
}
