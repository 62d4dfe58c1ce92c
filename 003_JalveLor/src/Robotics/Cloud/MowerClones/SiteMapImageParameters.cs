/*
 * Request body that GetSiteMapImageAsync posts as JSON to get a site map image, with wire names
 * taken from the JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.MowerClones;

public class SiteMapImageParameters
{
    [JsonProperty("showGoogleMapView")]
    public bool ShowGoogleMapView { get; set; }

    [JsonProperty("googleMapZoomLevel")]
    public int GoogleMapZoomLevel { get; set; }

    [JsonProperty("mapType")]
    public MapType MapType { get; set; }


    /// <summary>
    /// All five include flags default to true, so a new instance asks for working area, forbidden
    /// area, both transport paths and charging station unless a caller clears them.
    /// </summary>
    [JsonProperty("includeWorkingArea")]
    public bool IncludeWorkingArea { get; set; } = true;

    [JsonProperty("includeForbiddenArea")]
    public bool IncludeForbiddenArea { get; set; } = true;

    [JsonProperty("includeTransportPath")]
    public bool IncludeTransportPath { get; set; } = true;

    [JsonProperty("includeServiceTransportPath")]
    public bool IncludeServiceTransportPath { get; set; } = true;

    [JsonProperty("includeChargingStation")]
    public bool IncludeChargingStation { get; set; } = true;

    
}
