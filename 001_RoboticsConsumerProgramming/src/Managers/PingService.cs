/*
 * Checks whether a host is reachable by sending one ping to the host part of the given URL.
 */
using System.Net.NetworkInformation;

namespace Robotics.ConsumerProgramming.Managers;

public class PingService
{
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly Uri _hostUri;
    /// <summary>
    /// Used both as the ping timeout and as the cancellation deadline.
    /// </summary>
    private const int PingTimeoutMs = 2000;
    
    public PingService(string hostUrl)
    {
        // Throws UriFormatException for a string that is not an absolute URI.
        _hostUri = new Uri(hostUrl);
    }
    
    public async Task<bool> PingHostAsync()
    {
        try
        {
            _logger.Debug($"Pinging host: {_hostUri.Host}");
            var ping = new Ping();
            var reply = await ping.SendPingAsync(
                _hostUri.Host,
                TimeSpan.FromMilliseconds(PingTimeoutMs),
                null,
                null,
                new CancellationTokenSource(PingTimeoutMs).Token);

            // Any status other than Success, and any exception caught below, counts as
            // unreachable.
            return reply.Status == IPStatus.Success;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to ping host: {_hostUri.Host}");
            return false;
        }
    }
}
