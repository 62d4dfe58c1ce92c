using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the GPS of a mower
/// </summary>
public interface IGPS : IComponentReady, ISmartComponent
{
    /// <summary>
    ///     Gets the geofence information
    /// </summary>
    public IGeofence Geofence { get; }

    /// <summary>
    ///     Gets the GPS signal quality
    /// </summary>
    public Task<byte?> GetSignalQuality(bool cached = true);

    /// <summary>
    ///     Gets the number of satellites
    /// </summary>
    public Task<byte?> GetNumberOfSatellites(bool cached = true);

    /// <summary>
    ///     Gets the horizontal dilution of precision
    /// </summary>
    public Task<ushort?> GetHorizontalDop(bool cached = true);

    /// <summary>
    ///     Gets the cardinal direction of the mower
    /// </summary>
    public Task<CardinalPoints> GetCardinalDirection(bool cached = true);

    /// <summary>
    ///     Gets the decimal longitude of the mower
    /// </summary>
    public Task<double?> GetLongitude(bool cached = true);

    /// <summary>
    ///     Gets the decimal latitude of the mower
    /// </summary>
    public Task<double?> GetLatitude(bool cached = true);

    /// <summary>
    ///     Gets the longitude of the mower in Degree, Minute, Second notation
    /// </summary>
    public Task<string> GetDmsLongitude(bool cached = true);

    /// <summary>
    ///     Gets the latitude of the mower in Degree, Minute, Second notation
    /// </summary>
    public Task<string> GetDmsLatitude(bool cached = true);

    /// <summary>
    ///     Gets the X position of the mower
    /// </summary>
    public Task<ushort?> GetXPosition(bool cached = true);

    /// <summary>
    ///     Gets the Y position of the mower
    /// </summary>
    public Task<ushort?> GetYPosition(bool cached = true);

    /// <summary>
    ///     Gets the type of the GPS component
    /// </summary>
    public Task<GpsComponentType> GetComponentType(bool cached = true);

    /// <summary>
    ///     Gets the coverage percentage
    /// </summary>
    public Task<byte?> GetCoveragePercentage(bool cached = true);

    /// <summary>
    ///     Gets the GPS navigation status
    /// </summary>
    public Task<GpsNavigationStatus> GetNavigationStatus(bool cached = true);

    /// <summary>
    ///     Gets the GPS signal status
    /// </summary>
    public Task<GpsSignalStatus> GetSignalStatus(bool cached = true);

    /// <summary>
    ///     Gets the origin of the local position
    /// </summary>
    public Task<GPSCoordinate> GetLocalPositionOrigin();
}
