/*
 * Reads a mower's geofence settings and GPS presence through SendHelper and returns them as typed
 * values. Each public getter passes a cached property name, a request message and a response key
 * to GetPropertyValue, so the protected nullable properties hold the shared cached state.
 * RenewCache refills that state with one GetAll per message. The central point reply gives the
 * degree, minute and decimal parts of both coordinates, and the sensitivity reply gives
 * sensitivity, protection radius and time outside. Coordinate getters build degrees plus
 * fractional minutes into CoordinateDMM objects and return null as soon as any part is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <inheritdoc cref="IGeofence"/>
public class Geofence : ComponentBase, IGeofence
{
    #region VARIABLES

    #region CONSTANTS

    /// <summary>
    /// Used for component recognition
    /// </summary>
    private const string ComponentExistsMessage = "RealTimeData.GetGPSData()";

    /// <summary>
    /// Get central point message
    /// </summary>
    private const string CentralPointMessage = "SystemSettings.GetGeofenceCentralPoint(cmdInitiator: 0)";

    /// <summary>
    /// Get geofence sensitivity message
    /// </summary>
    private const string SensitivityMessage = "SystemSettings.GetGeofenceSensitivity(cmdInitiator: 0)";


    /// <summary>
    /// North/south value for central point
    /// </summary>
    private const string NorthSouthValue = "northSouth";

    /// <summary>
    /// East/west value for central point
    /// </summary>
    private const string EastWestValue = "eastWest";

    /// <summary>
    /// Used for component recognition
    /// </summary>
    private const string ComponentExistsValue = "gpstype";

    /// <summary>
    /// Response keys for the central point request. Each group of degree, minute and decimal keys
    /// is combined into one coordinate by GetLatitudeCoordinate or GetLongitudeCoordinate.
    /// </summary>
    private const string LatitudeDegreeValue = "latitudeDegree";

    private const string LatitudeMinuteValue = "latitudeMinute";

    private const string LatitudeDecimalValue = "latitudeDecimal";

    private const string LongitudeDegreeValue = "longitudeDegree";

    private const string LongitudeMinuteValue = "longitudeMinute";

    private const string LongitudeDecimalValue = "longitudeDecimal";

    /// <summary>
    /// Keys read from the reply to SensitivityMessage. The protection radius and time outside keys
    /// come from the same request, so one GetAll fills all three.
    /// </summary>
    private const string SensitivityValue = "geofenceSensitivity";

    private const string ProtectionAreaValue = "protectionAreaRadius_m";

    private const string TimeOutsideGeofenceValue = "timeOutsideGeofence_s";

    #endregion CONSTANTS

    #region AUTO PROPERTIES

    /// <summary>
    /// Cache component <see cref="LatitudeDegree"/>
    /// </summary>
    [CacheInclude]
    protected uint? LatitudeDegree { get; set; }

    /// <summary>
    /// Cache component <see cref="LatitudeMinute"/>
    /// </summary>
    [CacheInclude]
    protected uint? LatitudeMinute { get; set; }

    /// <summary>
    /// Cache component <see cref="LatitudeDecimal"/>
    /// </summary>
    [CacheInclude]
    protected uint? LatitudeDecimal { get; set; }

    /// <summary>
    /// Cache component <see cref="LongitudeDegree"/>
    /// </summary>
    [CacheInclude]
    protected uint? LongitudeDegree { get; set; }

    /// <summary>
    /// Cache component <see cref="LongitudeMinute"/>
    /// </summary>
    [CacheInclude]
    protected uint? LongitudeMinute { get; set; }

    [CacheInclude]
    protected uint? LongitudeDecimal { get; set; }

    /// <summary>
    /// Cache component <see cref="Sensitivity"/>
    /// </summary>
    [CacheInclude]
    protected byte? Sensitivity { get; set; }

    /// <summary>
    /// RenewCentralPointCache does not assign these two flags; GetCardinalPoint reads them through
    /// GetPropertyValue.
    /// </summary>
    [CacheInclude]
    protected byte? NorthSouth { get; set; }

    [CacheInclude]
    protected byte? EastWest { get; set; }

    [CacheInclude]
    protected ushort? ProtectionArea { get; set; }

    [CacheInclude]
    protected ushort? TimeOutsideGeofence { get; set; }

    /// <summary>
    /// Raw GPS type code behind CheckExists, where only 1 and 16 count as present.
    /// </summary>
    [CacheInclude]
    protected byte? GpsType { get; set; }

    #endregion AUTO PROPERTIES

    #endregion VARIABLES

    /// <inheritdoc cref="ComponentBase"/>
    public Geofence(
        SendHelper sendHelper, 
        bool cacheEnabled, 
        TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
    }

    #region PUBLIC METHODS

    /// <inheritdoc cref="IGeofence.GetLatitude"/>
    public async Task<double?> GetLatitude(bool cached = true)
    {
        // A missing coordinate part makes GetLatitudeCoordinate return null, and the
        // null-conditional passes that null on instead of throwing.
        return (await GetLatitudeCoordinate(cached))?.DecimalCoordinate;
    }

    /// <inheritdoc cref="IGeofence.GetLongitude"/>
    public async Task<double?> GetLongitude(bool cached = true)
    {
        return (await GetLongitudeCoordinate(cached))?.DecimalCoordinate;
    }

    /// <inheritdoc cref="IGeofence.GetDmsLatitude"/>
    public async Task<string> GetDmsLatitude(bool cached = true)
    {
        var coordinate = await GetLatitudeCoordinate(cached);
        if (coordinate is null)
            return null;

        // The hemisphere is read with GetCardinalPoint's default cached setting, whatever the
        // cached argument was. It is passed to GetDMMString together with the latitude axis.
        var cardinalPoint = await GetCardinalPoint();
        return coordinate.GetDMMString(GeoCoordinate.Latitude, cardinalPoint);
    }

    /// <inheritdoc cref="IGeofence.GetDmsLongitude"/>
    public async Task<string> GetDmsLongitude(bool cached = true)
    {
        var coordinate = await GetLongitudeCoordinate(cached);
        if (coordinate is null)
            return null;

        // Same hemisphere lookup as the latitude path, here paired with the longitude axis.
        var cardinalPoint = await GetCardinalPoint();
        return coordinate.GetDMMString(GeoCoordinate.Longitude, cardinalPoint);
    }

    /// <inheritdoc cref="IGeofence.GetSensitivity"/>
    public async Task<GeofenceSensitivity> GetSensitivity(bool cached = true)
    {
        // A null reply or a code above 5 falls to the default and yields Unknown; for example, a
        // reply of 3 maps to Medium.
        var sensitivity = (byte?)await GetPropertyValue(nameof(Sensitivity), SensitivityMessage, SensitivityValue, null, cached);

        // note: 0=custom, 1=very low, 2=low, 3=medium, 4=high, 5=very high
        switch (sensitivity)
        {
            case 0: return GeofenceSensitivity.Custom;
            case 1: return GeofenceSensitivity.VeryLow;
            case 2: return GeofenceSensitivity.Low;
            case 3: return GeofenceSensitivity.Medium;
            case 4: return GeofenceSensitivity.High;
            case 5: return GeofenceSensitivity.VeryHigh;
            default: return GeofenceSensitivity.Unknown;
        }
    }

    /// <inheritdoc cref="IGeofence.GetProtectionAreaRadius"/>
    public async Task<ushort?> GetProtectionAreaRadius(bool cached = true)
    {
        // The radius is read from the sensitivity request's reply, the same message
        // RenewSensitivityCache uses to fill ProtectionArea.
        return (ushort?)await GetPropertyValue(nameof(ProtectionArea), SensitivityMessage, ProtectionAreaValue,
            null, cached);
    }

    /// <inheritdoc cref="IGeofence.GetSecondsOutsideGeofence"/>
    public async Task<ushort?> GetSecondsOutsideGeofence(bool cached = true)
    {
        return (ushort?)await GetPropertyValue(nameof(TimeOutsideGeofence), SensitivityMessage, TimeOutsideGeofenceValue,
            null, cached);
    }

    /// <inheritdoc cref="IComponentBase.CheckExists"/>
    public async Task<bool> CheckExists(bool cached = true)
    {
        var gpsType = (byte?)await GetPropertyValue(nameof(GpsType), ComponentExistsMessage, ComponentExistsValue, null, cached);
        // A null reply fails both patterns, so a missing GPS type gives false rather than an
        // exception.
        return gpsType is 1 or 16;
    }

    #endregion PUBLIC METHODS

    #region INTERNAL METHODS

    /// <inheritdoc cref="ISmartComponent.RenewCache"/>
    public override async Task RenewCache()
    {
        // The three refreshes run one after another, each awaited before the next request is sent.
        await RenewCentralPointCache();
        await RenewSensitivityCache();
        await RenewComponentExistsCache();
    }

    #endregion INTERNAL METHODS

    #region PRIVATE METHODS

    private async Task RenewComponentExistsCache()
    {
        // The boolean result is discarded; the call is made for the uncached read of GpsType that
        // it performs.
        await CheckExists(false);
    }

    private async Task RenewSensitivityCache()
    {
        IDictionary<string, ResponseValue> result =
            await SendHelper.GetAll(SensitivityMessage);

        // An absent key sets the property to null, so a value from an earlier refresh is not kept.
        // A value outside the byte range makes Convert.ToByte throw.
        if (result.TryGetValue(SensitivityValue, out var value))
            Sensitivity = Convert.ToByte(value.Value);
        else
            Sensitivity = null;

        if (result.TryGetValue(ProtectionAreaValue, out value))
            ProtectionArea = Convert.ToUInt16(value.Value);
        else
            ProtectionArea = null;

        if (result.TryGetValue(TimeOutsideGeofenceValue, out value))
            TimeOutsideGeofence = Convert.ToUInt16(value.Value);
        else
            TimeOutsideGeofence = null;
    }

    private async Task RenewCentralPointCache()
    {
        IDictionary<string, ResponseValue> result =
            await SendHelper.GetAll(CentralPointMessage);

        // Each of the six parts is cleared when absent, so one missing part later makes the
        // matching coordinate getter return null. Values go through Convert.ToUInt16 before
        // widening to uint, so anything above 65535 throws.
        if (result.TryGetValue(LatitudeDegreeValue, out var value))
            LatitudeDegree = Convert.ToUInt16(value.Value);
        else
            LatitudeDegree = null;

        if (result.TryGetValue(LatitudeMinuteValue, out value))
            LatitudeMinute = Convert.ToUInt16(value.Value);
        else
            LatitudeMinute = null;

        if (result.TryGetValue(LatitudeDecimalValue, out value))
            LatitudeDecimal = Convert.ToUInt16(value.Value);
        else
            LatitudeDecimal = null;

        if (result.TryGetValue(LongitudeDegreeValue, out value))
            LongitudeDegree = Convert.ToUInt16(value.Value);
        else
            LongitudeDegree = null;

        if (result.TryGetValue(LongitudeMinuteValue, out value))
            LongitudeMinute = Convert.ToUInt16(value.Value);
        else
            LongitudeMinute = null;

        if (result.TryGetValue(LongitudeDecimalValue, out value))
            LongitudeDecimal = Convert.ToUInt16(value.Value);
        else
            LongitudeDecimal = null;
    }

    /// <summary>
    /// Fetches the three latitude parts in order and stops at the first null, so later parts are
    /// not requested.
    /// </summary>
    private async Task<CoordinateDMM> GetLatitudeCoordinate(bool cached)
    {
        var latDegree = (uint?) await GetPropertyValue(
            nameof(LatitudeDegree), CentralPointMessage, LatitudeDegreeValue, null, cached);
        if (latDegree is null)
            return null;

        var latMinute = (uint?)await GetPropertyValue(
            nameof(LatitudeMinute), CentralPointMessage, LatitudeMinuteValue, null, cached);
        if (latMinute is null)
            return null;

        var latDecimal = (uint?)await GetPropertyValue(
            nameof(LatitudeDecimal), CentralPointMessage, LatitudeDecimalValue, null, cached);
        if (latDecimal is null)
            return null;

        // Minute and decimal are joined as text and parsed with the invariant culture, so the dot
        // is always read as the separator; for example, minute 12 and decimal 345 give 12.345
        // minutes.
        var latMinutesDouble = double.Parse($"{latMinute}.{latDecimal}", CultureInfo.InvariantCulture);
        return new CoordinateDMM(latDegree.Value, latMinutesDouble);
    }

    /// <summary>
    /// Same steps as GetLatitudeCoordinate, using the longitude keys.
    /// </summary>
    private async Task<CoordinateDMM> GetLongitudeCoordinate(bool cached)
    {
        var lngDegree = (uint?)await GetPropertyValue(
            nameof(LongitudeDegree), CentralPointMessage, LongitudeDegreeValue, null, cached);
        if (lngDegree is null)
            return null;

        var lngMinute = (uint?)await GetPropertyValue(
            nameof(LongitudeMinute), CentralPointMessage, LongitudeMinuteValue, null, cached);
        if (lngMinute is null)
            return null;

        var lngDecimal = (uint?)await GetPropertyValue(
            nameof(LongitudeDecimal), CentralPointMessage, LongitudeDecimalValue, null, cached);
        if (lngDecimal is null)
            return null;

        var lngMinutesDouble = double.Parse($"{lngMinute}.{lngDecimal}", CultureInfo.InvariantCulture);
        return new CoordinateDMM(lngDegree.Value, lngMinutesDouble);
    }

    /// <summary>
    /// Maps the two hemisphere flags to a quadrant of CardinalPoints.
    /// </summary>
    private async Task<CardinalPoints> GetCardinalPoint(bool cached = true)
    {
        // note: 0=south, 1=north
        var northSouth = (byte?) await GetPropertyValue(
            nameof(NorthSouth), CentralPointMessage, NorthSouthValue, null, cached);

        // note: 0=west, 1=east
        var eastWest = (byte?) await GetPropertyValue(
            nameof(EastWest), CentralPointMessage, EastWestValue, null, cached);

        // Only 1 selects the north branch; 0, null or any other value takes the south branch.
        if (northSouth is 1)
        {
            switch (eastWest)
            {
                case 0: return CardinalPoints.NorthWest;
                case 1: return CardinalPoints.NorthEast;
            }
        }
        else
        {
            switch (eastWest)
            {
                case 0: return CardinalPoints.SouthWest;
                case 1: return CardinalPoints.SouthEast;
            }
        }

        // Reached when eastWest is null or neither 0 nor 1, whatever northSouth is; for example,
        // northSouth 0 with eastWest null still gives NorthEast.
        return CardinalPoints.NorthEast;
    }

    #endregion PRIVATE METHODS
}
