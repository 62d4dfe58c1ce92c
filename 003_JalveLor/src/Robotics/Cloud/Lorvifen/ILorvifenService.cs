using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lorvifen;

public interface ILorvifenService
{
    /// <summary>
    /// Opens a telemetry client authenticated as the given user. Call SubscribeAsync on the
    /// returned client before expecting any events.
    /// </summary>
    Task<ILorvifenClient> ConnectAsync(IUserCredentials userCredentials, CancellationToken cancellationToken = default);
        
    /// <summary>
    /// Gets the device shadow of the mower with given serial number.
    /// </summary>
    /// <param name="serialNumber">The serial number</param>
    /// <param name="ralretraModel">The ralretra model needed to parse the packets</param>
    /// <param name="userCredentials">The userCredentials</param>
    /// <param name="cancellationToken">The cancelation token</param>
    /// <returns>The device shadow</returns>
    /// <exception cref="HttpRequestException">On response not success status code</exception>
    Task<DeviceShadow> GetDeviceShadowAsync(uint serialNumber, RalretraModel ralretraModel, IUserCredentials userCredentials,
        CancellationToken cancellationToken = default);
        
    /// <summary>
    /// Gets the device shadow as the raw service response, without parsing it through a ralretra model.
    /// </summary>
    Task<RawDeviceShadowResponse> GetRawDeviceShadowAsync(uint serialNumber, IUserCredentials userCredentials,
        CancellationToken cancellationToken = default);
        
    /// <summary>
    /// Returns null when the service reports no connection state for the mower.
    /// </summary>
    Task<bool?> GetConnectedAsync(uint serialNumber, IUserCredentials userCredentials,
        CancellationToken cancellationToken = default);
}
