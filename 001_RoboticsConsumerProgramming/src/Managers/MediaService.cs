/*
 * Fetches product image links and media packets from the backend by media index, and keeps
 * successful results in thread-safe caches keyed by that index. A device type and variant are
 * first mapped to a media index through CatalogService. Failures are logged and returned as null
 * instead of thrown.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;

namespace Robotics.ConsumerProgramming.Managers;

public class MediaService
{
    private readonly HttpClient _client;
    private readonly CatalogService _catalogService;
    private readonly string _baseUrl;
    
    private readonly NLog.ILogger _logger;
    /// <summary>
    /// Holds only image links from successful responses, so a failed request is tried again on the
    /// next call.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _successfullImageRetrievals;
    /// <summary>
    /// May also hold null or empty packets, and those are fetched again rather than returned.
    /// </summary>
    private readonly ConcurrentDictionary<int, Dictionary<string, Uri>> _successfullMediaPacketRetrievals;

    public MediaService(HttpClient client, Interfaces.ISettings settings, CatalogService catalogService, string baseUrl = "https://backend.example")
    {
        _client = client;
        _catalogService = catalogService;
        _baseUrl = baseUrl;
        _logger = NLog.LogManager.GetCurrentClassLogger();
        _successfullImageRetrievals = new ConcurrentDictionary<int, string>();
        _successfullMediaPacketRetrievals = new ConcurrentDictionary<int, Dictionary<string, Uri>>();
    }
    
    public async Task<string> GetProductImageSasUri(int deviceType, int deviceVariant, CancellationToken cancellationToken)
    {
        var mediaIndex = _catalogService.GetMediaIndex(deviceType, deviceVariant);
        // A result of -1 from the catalog means no media index exists for this type and variant.
        if (mediaIndex == -1)
        {
            _logger.Error($"Media index not found for deviceType: {deviceType}, deviceVariant: {deviceVariant}");
            return null;
        }
        return await GetProductImageSasUri(mediaIndex, cancellationToken);
    }

    public async Task<string> GetProductImageSasUri(int mediaIndex, CancellationToken cancellationToken)
    {
        // Check if there is already a successful download
        if (_successfullImageRetrievals.TryGetValue(mediaIndex, out var existingSasUri))
        {
            return existingSasUri;   
        }

        // For media index 7 the request goes to {_baseUrl}/productimage/7.
        var url = $"{_baseUrl}/productimage/{mediaIndex}";

        try
        {
            var response = await _client.GetAsync(url, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var sasUri = await response.Content.ReadAsStringAsync();
                // Remove leading and trailing double quotes if present
                sasUri = sasUri.Trim('"');
                // Later calls for the same index return this link without sending a request.
                _successfullImageRetrievals[mediaIndex] = sasUri;
                return sasUri;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to download media from url: {url}");
        }
        
        // Reached both for a non-success status and for an exception, including cancellation.
        return null;
    }

    public async Task<Dictionary<string, Uri>> GetMediaPacket(int mediaIndex, CancellationToken cancellationToken)
    {
        var url = $"{_baseUrl}/mediapacket/{mediaIndex}";

        try
        {
            // Check if there is already a successful download
            if (_successfullMediaPacketRetrievals.TryGetValue(mediaIndex, out var existingMediaPacket))
            {
                // Only a packet with at least one entry is served from the cache. A null or empty
                // packet leads to a new request.
                if (existingMediaPacket?.Count > 0)
                {
                    return existingMediaPacket;
                }
            }
            
            
            var response = await _client.GetAsync(url, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                // The body is read as a JSON object that maps names to URIs, and the result is
                // cached even when it is null or empty.
                var mediapacket = await response.Content.ReadFromJsonAsync<Dictionary<string, Uri>>(cancellationToken);
                _successfullMediaPacketRetrievals[mediaIndex] = mediapacket;
                return mediapacket;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to download media from url: {url}");
        }
        
        return null;
    }
}
