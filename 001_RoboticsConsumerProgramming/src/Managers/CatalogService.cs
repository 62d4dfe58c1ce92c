/*
 * Fetches the product catalog from the backend's catalog endpoint once, caches it, and answers
 * lookups against the cached model list. Lookups match either a device type and variant pair or a
 * brand. LoadCatalogAsync must succeed before any lookup, because each lookup dereferences the
 * cache directly; IsCatalogLoaded reports whether that has happened.
 */
using NLog;
using Robotics.ConsumerProgramming.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Robotics.ConsumerProgramming.Enums;

namespace Robotics.ConsumerProgramming.Managers;

public class CatalogService : ConsumerBackendApiBase
{
    private readonly NLog.ILogger _logger;
    private readonly string _url;
    /// <summary>
    /// Stays null until a load succeeds and is never replaced afterwards.
    /// </summary>
    private ProductCatalog? _productCatalog;

    public CatalogService(HttpClient client, string baseUrl = LiveUrl) : base(client)
    {
        _url = baseUrl;
        _logger = LogManager.GetCurrentClassLogger();
    }

    public bool IsCatalogLoaded => _productCatalog != null;

    public bool IsDeviceSupported(int deviceType, int deviceVariant)
    {
        return _productCatalog!.Models.Any(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
    }

    public int GetMediaIndex(int deviceType, int deviceVariant)
    {
        var model = _productCatalog!.Models.FirstOrDefault(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
        // Returns -1 when no model has this type and variant pair.
        return model?.MediaGroupIndex ?? -1;
    }

    public IReadOnlyCollection<DeviceModel> GetModelsByBrand(Brand brand)
    {
        // Copies the matches into a new list, so the caller gets a snapshot rather than a live
        // query.
        return _productCatalog!.Models.Where(m => m.Brand == brand).ToList();
    }

    public string GetModelName(int deviceType, int deviceVariant)
    {
        var model = _productCatalog!.Models.FirstOrDefault(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
        // Returns an empty string when no model matches.
        return model?.Model ?? string.Empty;
    }
    
    public async Task<bool> LoadCatalogAsync(CancellationToken cancellationToken)
    {
        // Once a catalog is cached, later calls return true without sending any request.
        if (IsCatalogLoaded)
        {
            _logger.Info("Catalog already loaded");
            return true;
        }
        
        _logger.Info("Loading catalog");
        var url = $"{_url}/catalog";

        var catalog = await GetAsync<ProductCatalog?>(url, cancellationToken);
        // A failed request or a JSON null body leaves the cache empty, so the method returns false
        // and a later call tries again.
        if (catalog is not null)
        {
            _productCatalog = catalog;
            _logger.Info("Catalog version:" + catalog.CreatedFromVersion + " loaded");
        }
        
        return IsCatalogLoaded;
    }
}
