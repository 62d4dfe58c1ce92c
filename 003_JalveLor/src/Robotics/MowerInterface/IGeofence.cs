using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Information that relates to the geofence functionality
/// </summary>
public interface IGeofence : ISmartComponent
{
    /// <summary>
    ///     Attempts to get the decimal latitude of the geofence.
    ///     Not all Mowers support the Geofence function.
    /// </summary>
    /// <returns>The Latitude of the Geofence as a decimal</returns>
    public Task<double?> GetLatitude(bool cached = true);

    /// <summary>
    ///     Attempts to get the decimal longitude of the geofence.
    ///     Not all Mowers support the Geofence function.
    /// </summary>
    /// <returns>The Longitude of the Geofence as a decimal</returns>
    public Task<double?> GetLongitude(bool cached = true);

    /// <summary>
    ///     Gets the Latitude of the geofence in Degree, Minute, Second notation
    /// </summary>
    public Task<string> GetDmsLatitude(bool cached = true);

    /// <summary>
    ///     Gets the Longitude of the Geofence in Degree, Minute, Second notation
    /// </summary>
    public Task<string> GetDmsLongitude(bool cached = true);

    /// <summary>
    ///     Attempts to get the geofence sensitivity
    /// </summary>
    /// <returns>The geofence sensitivity</returns>
    public Task<GeofenceSensitivity> GetSensitivity(bool cached = true);

    /// <summary>
    /// Radius of the geofence protection area; null when it could not be read.
    /// </summary>
    public Task<ushort?> GetProtectionAreaRadius(bool cached = true);

    /// <summary>
    /// Seconds spent outside the geofence; null when the value is unavailable.
    /// </summary>
    public Task<ushort?> GetSecondsOutsideGeofence(bool cached = true);
}
