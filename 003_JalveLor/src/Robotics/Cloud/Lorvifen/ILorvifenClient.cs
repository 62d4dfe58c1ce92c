using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lorvifen;

/// <summary>
/// A live telemetry connection that raises events for subscribed mowers. Dispose it to close the
/// connection.
/// </summary>
public interface ILorvifenClient : IAsyncDisposable
{
    /// <summary>
    /// Event like <see cref="AttributeEvent"/> but provides access to the raw JSON structure.
    /// This can be computationally less expensive because the structure is not parsed into <see cref="DeviceShadow"/>.
    /// </summary>
    ///
    /// <remarks>
    /// This event publishes data straight from the AWS IoT service.
    /// It is useful for OCI only, but how it is structured has nothing
    /// to do with mower's ralretra structure.
    /// </remarks>
    event EventHandler<LorvifenRawEventArgs> RawEvent;
        
    /// <summary>
    /// Attribute-based telemetry event.
    /// </summary>
    event EventHandler<LorvifenAttributeEventArgs> AttributeEvent;

    /// <summary>
    /// Returns the value indicating whether the client is connected; true means it is.
    /// </summary>
    bool Connected { get; }
        
    /// <summary>
    /// Subscribes the client to a mower serial number.
    /// </summary>
    /// <param name="serialNumber">Serial number</param>
    Task SubscribeAsync(uint serialNumber);

    /// <summary>
    /// Sets up attribute events, providing <see cref="AttributeEvent"/>.
    /// Causes inflation/deflation computational overhead.
    /// </summary>
    /// <param name="parsingModel">Represents a parsing model for Ralretra definition</param>
    /// <param name="exceptionBehavior">
    /// How to behave when exception occur when receiving telemetry
    /// </param>
    void SetupAttributeEvents(RalretraModel parsingModel,
        ExceptionBehavior exceptionBehavior = ExceptionBehavior.Ignore);
}
