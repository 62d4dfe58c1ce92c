namespace JalveLor.Robotics.Cloud.ExternalServicesProxy;

/// <summary>
/// Google maps image format.
/// </summary>
public enum GoogleMapsImageFormat
{
    /// <summary>
    /// Specifies the 8-bit PNG format
    /// </summary>
    Png = 0x00,

    /// <summary>
    /// Specifies the 8-bit PNG format.
    /// </summary>
    Png8 = 0x01,

    /// <summary>
    /// Specifies the 32-bit PNG format.
    /// </summary>
    Png32 = 0x02,

    /// <summary>
    /// Specifies the GIF format.
    /// </summary>
    Gif = 0x03,

    /// <summary>
    /// Specifies the JPEG format.
    /// </summary>
    Jpeg = 0x04,
}

/// <summary>
/// Image scale types.
/// </summary>
public enum GoogleMapsImageScale
{
    /// <summary>
    /// Standard resolution.
    /// </summary>
    One = 1,

    /// <summary>
    /// High resolution.
    /// </summary>
    Two = 2,
}

/// <summary>
/// Map types.
/// See the documentation (https://developers.google.com/maps/documentation/maps-static/dev-guide).
/// </summary>
public enum GoogleMapsMapType
{
    /// <summary>
    /// The default map.
    /// </summary>
    Roadmap,

    /// <summary>
    /// Only satellite imagery.
    /// </summary>
    Satellite,

    /// <summary>
    /// A combination of road map and satellite imagery.
    /// </summary>
    Hybrid,

    /// <summary>
    /// A physical map based on terrain information.
    /// </summary>
    Terrain,
}
