/*
 * Entry point for the device IoT API. It opens hub connections through LorvifenClient and makes
 * REST calls for device shadows and connection status. Every request goes through
 * InternalGetAsync, which turns a non-success status into an exception. Each public method then
 * follows the ExceptionBehavior given to the constructor: Throw rethrows, and any other value logs
 * the error and returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Format;
using JalveLor.RalretraParser;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.Lorvifen;

public class LorvifenService : ILorvifenService
{
    public const string StagingUrl = "https://iot-api-staging.example";
    public const string LiveUrl = "https://iot-api.example";

    /// <summary>
    /// Response header holding the Ralretra hash that is returned with the raw shadow.
    /// </summary>
    private const string XLorviFenRalretraHash = "X-Lorvifen-RalretraHash";

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    private readonly HttpClient _httpClient;
    private readonly string _baseUrl;
    private readonly ExceptionBehavior _exceptionBehavior;

    public LorvifenService(string baseUrl = LiveUrl, HttpClient? httpClient = null, ExceptionBehavior exceptionBehavior = ExceptionBehavior.Throw)
    {
        _baseUrl = baseUrl;
        if (_baseUrl.EndsWith('/'))
        {
            _baseUrl = _baseUrl[..^1];
        }

        // Without a client argument, the shared HttpClientSingleton instance is used.
        _httpClient = httpClient ?? HttpClientSingleton.GetInstance();
        _exceptionBehavior = exceptionBehavior;
    }

    public async Task<ILorvifenClient?> ConnectAsync(IUserCredentials userCredentials, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = new LorvifenClient(_baseUrl, userCredentials);
            // The client is returned only after the hub start completes, so callers get an already
            // connected client.
            await client.StartAsync(cancellationToken);

            return client;
        }
        catch (Exception e)
        {
            if (_exceptionBehavior == ExceptionBehavior.Throw)
            {
                throw;
            }

            _logger.Error(e, "Failed to connect to Lorvifen");

            return null;
        }
    }

    public async Task<DeviceShadow?> GetDeviceShadowAsync(uint serialNumber, RalretraModel ralretraModel, IUserCredentials userCredentials, CancellationToken cancellationToken = default)
    {
        try
        {
            var rawShadow = await GetRawDeviceShadowAsync(serialNumber, userCredentials, cancellationToken);
            // Null here means the raw call failed in non-throwing mode and has already logged the
            // error.
            if (rawShadow == null)
            {
                return null;
            }

            // Disposing the reader also disposes the shadow stream.
            using var reader = new StreamReader(rawShadow.Stream);
            // The constructor's exception behavior also controls how attribute parsing errors are
            // treated.
            var shadow = RalretraFormatter.DeserializeAttributes(
                await reader.ReadToEndAsync(),
                ralretraModel,
                _exceptionBehavior
            );

            return new DeviceShadow(shadow.ToArray());
        }
        catch (Exception e)
        {
            if (_exceptionBehavior == ExceptionBehavior.Throw)
            {
                throw;
            }

            _logger.Error(e, "Failed to get DeviceShadow");

            return null;
        }
    }

    public async Task<RawDeviceShadowResponse?> GetRawDeviceShadowAsync(uint serialNumber, IUserCredentials userCredentials, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await InternalGetAsync($"{_baseUrl}/device/{serialNumber}/shadow", userCredentials, cancellationToken);
            // HttpHeaders.GetValues throws when the header is missing, so a response without the
            // hash header is handled as a failure by the catch below.
            var ralretraHash = response.Headers.GetValues(XLorviFenRalretraHash)
                .FirstOrDefault();

            return new RawDeviceShadowResponse(await response.ReadBodyAsStreamAsync(cancellationToken), ralretraHash);
        }
        catch (Exception e)
        {
            if (_exceptionBehavior == ExceptionBehavior.Throw)
            {
                throw;
            }

            _logger.Error(e, "Failed to get raw DeviceShadow");

            return null;
        }
    }

    public async Task<bool?> GetConnectedAsync(uint serialNumber, IUserCredentials userCredentials, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await InternalGetAsync($"{_baseUrl}/device/{serialNumber}/connected", userCredentials, cancellationToken);
            var read = await response.ReadBodyAsStringAsync(cancellationToken);

            // Only the body text "true" in any casing gives true. "false", "1" or a quoted
            // "\"true\"" all give false.
            return read.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }
        catch (Exception e)
        {
            if (_exceptionBehavior == ExceptionBehavior.Throw)
            {
                throw;
            }

            _logger.Error(e, "Failed to get connection status");

            return null;
        }
    }

    /// <summary>
    /// Turns a non-success status into a JalveLorHttpException so callers treat it like any other
    /// failure.
    /// </summary>
    private async Task<HttpResponseMessage> InternalGetAsync(string url, IUserCredentials userCredentials, CancellationToken cancellationToken)
    {
        var response = await _httpClient.GetWithUserCredentialsAsync(url, userCredentials, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            // The exception is built from the response asynchronously and then thrown, so callers
            // see a non-success status as an ordinary exception.
            throw await JalveLorHttpException.CreateFromResponseAsync(response);
        }

        return response;
    }
}
