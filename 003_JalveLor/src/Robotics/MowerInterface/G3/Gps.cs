/*
 * Reads the mower's real-time GPS data through one query message and keeps each reported field in
 * a nullable, cache-marked property. The getters turn those raw numbers into clamped counts,
 * enums, a cardinal direction and latitude and longitude values. Each field getter passes
 * GetPropertyValue the name of its property, the shared message, the field key and a flag that
 * chooses a cached or a fresh read. RenewCache refills all fifteen properties from a single GetAll
 * reply. A coordinate arrives split into a packed degree-minute integer and a decimal-minute
 * integer, and GetCoordinate joins the two into a CoordinateDMM.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

public class Gps : ComponentBase, IGPS, IComponentReady, ISmartComponent
{
    /// <summary>
    /// One query serves every GPS getter and the cache renewal, so a single reply carries all
    /// fields.
    /// </summary>
    private const string GpsDataMessage = "RealTimeData.GetGPSData()";

    /// <summary>
    /// These are the keys looked up in the reply's parameter dictionary, and each one pairs with
    /// one cache-marked property below.
    /// </summary>
    private const string SignalQualityValue = "quality";
    private const string NumberOfSatellitesValue = "noofsatellites";
    private const string HorizontalDopValue = "hdop";
    private const string NorthSouthValue = "northsouth";
    private const string EastWestValue = "eastwest";
    private const string LatitudeDegreeMinuteValue = "latitudedegreeminute";
    private const string LatitudeDecimalMinuteValue = "latitudedecimalminute";
    private const string LongitudeDegreeMinuteValue = "longitudedegreeminute";
    private const string LongitudeDecimalMinuteValue = "longitudedecimalminute";
    private const string XPosValue = "xpos";
    private const string YPosValue = "ypos";
    private const string GpsTypeValue = "gpstype";
    private const string GpsCoverageValue = "gpscoverage";
    private const string GpsNavigationStatusValue = "gpsnavigationstatus";
    private const string GpsSignalStatusValue = "gpsstatus";

    /// <summary>
    /// Called on every GetReadyState, so readiness reflects the current mower state rather than the
    /// GPS cache.
    /// </summary>
    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public Gps(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        _mowerStateFunc = mowerStateFunc;
        // The geofence gets the same send helper and cache settings, so it shares the connection
        // and the expiry policy.
        Geofence = new Geofence(sendHelper, cacheEnabled, expiresAfter);
    }

    public IGeofence Geofence { get; }

    /// <summary>
    /// Each property holds the value from the last RenewGpsCache, or null when the reply lacked its
    /// key, and the getters address it by nameof.
    /// </summary>
    [CacheInclude] protected byte? SignalQuality { get; set; }

    [CacheInclude] protected byte? NumberOfSatellites { get; set; }

    [CacheInclude] protected ushort? HorizontalDop { get; set; }

    [CacheInclude] protected byte? NorthSouth { get; set; }

    [CacheInclude] protected byte? EastWest { get; set; }

    [CacheInclude] protected uint? LatitudeDegreeMinute { get; set; }

    [CacheInclude] protected uint? LatitudeDecimalMinute { get; set; }

    [CacheInclude] protected uint? LongitudeDegreeMinute { get; set; }

    [CacheInclude] protected uint? LongitudeDecimalMinute { get; set; }

    [CacheInclude] protected ushort? XPos { get; set; }

    [CacheInclude] protected ushort? YPos { get; set; }

    [CacheInclude] protected byte? GpsType { get; set; }

    [CacheInclude] protected byte? Coverage { get; set; }

    [CacheInclude] protected byte? NavigationStatus { get; set; }

    [CacheInclude] protected byte? SignalStatus { get; set; }
       
    public async Task<byte?> GetSignalQuality(bool cached = true)
    {
        return (byte?)await GetPropertyValue(nameof(SignalQuality), GpsDataMessage, SignalQualityValue, cached: cached);
    }

    public async Task<byte?> GetNumberOfSatellites(bool cached = true)
    {
        var numberOfSatellites = (byte?)await GetPropertyValue(nameof(NumberOfSatellites), GpsDataMessage, NumberOfSatellitesValue, cached: cached);
        if (numberOfSatellites == null)
        {
            return null;
        }

        // Counts above 20 are clamped, so a reported 23 is returned as 20.
        if (numberOfSatellites > 20)
        {
            return 20;
        }
        
        if (numberOfSatellites < 0)
        {
            return 0;
        }

        return numberOfSatellites;
    }

    public async Task<ushort?> GetHorizontalDop(bool cached = true)
    {
        return (ushort?)await GetPropertyValue(nameof(HorizontalDop), GpsDataMessage, HorizontalDopValue, cached: cached);
    }

    public async Task<CardinalPoints> GetCardinalDirection(bool cached = true)
    {
        // A missing value becomes 0, so an absent north-south flag selects the southern branch
        // below.
        var northSouth = (byte?)await GetPropertyValue(nameof(NorthSouth), GpsDataMessage, NorthSouthValue, cached: cached) ?? 0;
        var eastWest = (byte?)await GetPropertyValue(nameof(EastWest), GpsDataMessage, EastWestValue, cached: cached) ?? 0;

        // Only 1 means north; any other value, including the 0 from a missing field, is treated as
        // south.
        if (northSouth == 1)
        {
            // An east-west value of 0 means west and 1 means east, so north-south 1 with east-west
            // 0 gives NorthWest.
            switch (eastWest)
            {
                case 0:
                    return CardinalPoints.NorthWest;
                case 1:
                    return CardinalPoints.NorthEast;
            }
        }
        else
        {
            switch (eastWest)
            {
                case 0:
                    return CardinalPoints.SouthWest;
                case 1:
                    return CardinalPoints.SouthEast;
            }
        }

        // Reached only when east-west is neither 0 nor 1, for example 2, whatever the north-south
        // flag says.
        return CardinalPoints.NorthEast;
    }

    public async Task<double?> GetLatitude(bool cached = true)
    {
        // Null when either coordinate part is missing or the degree-minute value has fewer than
        // two digits; otherwise it is the decimal form held by the CoordinateDMM.
        return (await GetLatitudeCoordinate(cached))?.DecimalCoordinate;
    }

    public async Task<double?> GetLongitude(bool cached = true)
    {
        return (await GetLongitudeCoordinate(cached))?.DecimalCoordinate;
    }

    public async Task<string?> GetDmsLongitude(bool cached = true)
    {
        var coordinate = await GetLongitudeCoordinate(cached);
        if (coordinate == null)
        {
            return null;
        }

        // The direction, built from both hemisphere flags, goes with the axis to GetDMMString,
        // which formats the coordinate.
        var cardinalDirection = await GetCardinalDirection();

        return coordinate.GetDMMString(GeoCoordinate.Longitude, cardinalDirection);
    }

    public async Task<string?> GetDmsLatitude(bool cached = true)
    {
        var coordinate = await GetLatitudeCoordinate(cached);
        if (coordinate == null)
        {
            return null;
        }

        var cardinalDirection = await GetCardinalDirection();

        return coordinate.GetDMMString(GeoCoordinate.Latitude, cardinalDirection);
    }

    public async Task<ushort?> GetXPosition(bool cached = true)
    {
        return (ushort?)await GetPropertyValue(nameof(XPos), GpsDataMessage, XPosValue, cached: cached);
    }

    public async Task<ushort?> GetYPosition(bool cached = true)
    {
        return (ushort?)await GetPropertyValue(nameof(YPos), GpsDataMessage, YPosValue, cached: cached);
    }

    public async Task<GpsComponentType> GetComponentType(bool cached = true)
    {
        var componentType = (byte?)await GetPropertyValue(nameof(GpsType), GpsDataMessage, GpsTypeValue, cached: cached);
        if (componentType != null)
        {
            // 0x01 maps to GpsBoard and 0x10 to ComBoard; null or any other code gives Unknown,
            // which CheckExists treats as absent.
            switch (componentType)
            {
                case 0x01:
                    return GpsComponentType.GpsBoard;
                case 0x10:
                    return GpsComponentType.ComBoard;
            }
        }

        return GpsComponentType.Unknown;
    }

    public async Task<byte?> GetCoveragePercentage(bool cached = true)
    {
        return (byte?)await GetPropertyValue(nameof(Coverage), GpsDataMessage, GpsCoverageValue, cached: cached);
    }

    public async Task<GpsNavigationStatus> GetNavigationStatus(bool cached = true)
    {
        var navigationStatus = (byte?)await GetPropertyValue(nameof(NavigationStatus), GpsDataMessage, GpsNavigationStatusValue, cached: cached);
        if (navigationStatus != null)
        {
            // Codes 0 to 5 map to statuses; null or a code above 5 yields Unknown.
            switch (navigationStatus)
            {
                case 0:
                    return GpsNavigationStatus.NotFound;
                case 1:
                    return GpsNavigationStatus.UndefinedError;
                case 2:
                    return GpsNavigationStatus.Disabled;
                case 3:
                    return GpsNavigationStatus.NoSignal;
                case 4:
                    return GpsNavigationStatus.MapInitializing;
                case 5:
                    return GpsNavigationStatus.UsingMap;
            }
        }

        return GpsNavigationStatus.Unknown;
    }

    public async Task<GpsSignalStatus> GetSignalStatus(bool cached = true)
    {
        var signalStatus = (byte?)await GetPropertyValue(nameof(SignalStatus), GpsDataMessage, GpsSignalStatusValue, cached: cached);
        if (signalStatus != null)
        {
            // Code 2 has no case, so it yields Unknown, as do null and codes above 5.
            switch (signalStatus)
            {
                case 0:
                    return GpsSignalStatus.Unavailable;
                case 1:
                    return GpsSignalStatus.UndefinedError;
                case 3:
                    return GpsSignalStatus.NoSignal;
                case 4:
                    return GpsSignalStatus.WeakSignal;
                case 5:
                    return GpsSignalStatus.GoodSignal;
            }
        }

        return GpsSignalStatus.Unknown;
    }

    public Task<GPSCoordinate?> GetLocalPositionOrigin()
    {
        // No origin is reported here; the task completes at once with null.
        return Task.FromResult<GPSCoordinate?>(null);
    }

    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc();

        // Flags are combined, so a locked mower reports Available | Locked.
        var readyState = ReadyState.Available;

        if (mowerState.Locked)
        {
            readyState |= ReadyState.Locked;
        }

        return readyState;
    }

    public async Task<bool> CheckExists(bool cached = true)
    {
        // The component counts as present only when its type byte is one of the two recognised
        // codes.
        return await GetComponentType(cached) != GpsComponentType.Unknown;
    }

    public override async Task RenewCache()
    {
        await RenewGpsCache();
    }

    /// <summary>
    /// Splits a packed degree-minute integer: the last two digits are whole minutes and any digits
    /// before them are degrees, while minuteDecimal supplies the digits after the decimal point.
    /// Example: 5712 with 3456 gives degree 57 and minute 12.3456. A null degree-minute returns
    /// null, and a null decimal is read as 0, giving 12.0.
    /// </summary>
    internal static CoordinateDMM? GetCoordinate(uint? degreeMinute, uint? minuteDecimal)
    {
        if (degreeMinute == null)
        {
            return null;
        }

        if (minuteDecimal == null)
        {
            minuteDecimal = 0;
        }

        // A single digit such as 7 cannot hold two minute digits, so no coordinate is built.
        if (degreeMinute.ToString()!.Length < 2)
        {
            return null;
        }

        var dm = degreeMinute.ToString();
        // With exactly two digits there are no degree digits, so the degree is 0.
        var degree = dm!.Length > 2 ? uint.Parse(dm.Substring(0, dm.Length - 2)) : 0;
        // The invariant culture keeps '.' as the decimal separator whatever the thread culture is.
        var minute = double.Parse($"{degreeMinute.ToString()!.Substring(dm.Length - 2)}.{minuteDecimal}", NumberStyles.Any, CultureInfo.InvariantCulture);

        return new CoordinateDMM(degree, minute);
    }

    private async Task RenewGpsCache()
    {
        // One request fetches every field, and each key below is then set or cleared on its own.
        var parameters = await SendHelper.GetAll(GpsDataMessage);
        if (parameters.TryGetValue(SignalQualityValue, out var signalQualityResult))
        {
            // Convert throws on text that is not a number or is out of range for a byte, such as
            // "300". That ends the renewal with the earlier properties already updated.
            SignalQuality = Convert.ToByte(signalQualityResult.Value);
        }
        else
        {
            SignalQuality = null;
        }
        if (parameters.TryGetValue(NumberOfSatellitesValue, out var numberOfSatellitesResult))
        {
            NumberOfSatellites = Convert.ToByte(numberOfSatellitesResult.Value);
        }
        else
        {
            NumberOfSatellites = null;
        }
        if (parameters.TryGetValue(HorizontalDopValue, out var horizontalDopResult))
        {
            HorizontalDop = Convert.ToUInt16(horizontalDopResult.Value);
        }
        else
        {
            HorizontalDop = null;
        }
        if (parameters.TryGetValue(NorthSouthValue, out var northSouthResult))
        {
            NorthSouth = Convert.ToByte(northSouthResult.Value);
        }
        else
        {
            NorthSouth = null;
        }
        if (parameters.TryGetValue(EastWestValue, out var eastWestResult))
        {
            EastWest = Convert.ToByte(eastWestResult.Value);
        }
        else
        {
            EastWest = null;
        }
        if (parameters.TryGetValue(LatitudeDegreeMinuteValue, out var latitudeDegreeMinuteResult))
        {
            LatitudeDegreeMinute = Convert.ToUInt32(latitudeDegreeMinuteResult.Value);
        }
        else
        {
            LatitudeDegreeMinute = null;
        }
        if (parameters.TryGetValue(LatitudeDecimalMinuteValue, out var latitudeDecimalMinuteResult))
        {
            LatitudeDecimalMinute = Convert.ToUInt32(latitudeDecimalMinuteResult.Value);
        }
        else
        {
            LatitudeDecimalMinute = null;
        }
        if (parameters.TryGetValue(LongitudeDegreeMinuteValue, out var longitudeDegreeMinuteResult))
        {
            LongitudeDegreeMinute = Convert.ToUInt32(longitudeDegreeMinuteResult.Value);
        }
        else
        {
            LongitudeDegreeMinute = null;
        }
        if (parameters.TryGetValue(LongitudeDecimalMinuteValue, out var longitudeDecimalMinuteResult))
        {
            LongitudeDecimalMinute = Convert.ToUInt32(longitudeDecimalMinuteResult.Value);
        }
        else
        {
            LongitudeDecimalMinute = null;
        }
        if (parameters.TryGetValue(XPosValue, out var xPosResult))
        {
            XPos = Convert.ToUInt16(xPosResult.Value);
        }
        else
        {
            XPos = null;
        }
        if (parameters.TryGetValue(YPosValue, out var yPosResult))
        {
            YPos = Convert.ToUInt16(yPosResult.Value);
        }
        else
        {
            YPos = null;
        }
        if (parameters.TryGetValue(GpsTypeValue, out var gpsTypeResult))
        {
            GpsType = Convert.ToByte(gpsTypeResult.Value);
        }
        else
        {
            GpsType = null;
        }
        if (parameters.TryGetValue(GpsCoverageValue, out var gpsCoverageResult))
        {
            Coverage = Convert.ToByte(gpsCoverageResult.Value);
        }
        else
        {
            Coverage = null;
        }
        if (parameters.TryGetValue(GpsNavigationStatusValue, out var gpsNavigationStatusResult))
        {
            NavigationStatus = Convert.ToByte(gpsNavigationStatusResult.Value);
        }
        else
        {
            NavigationStatus = null;
        }
        if (parameters.TryGetValue(GpsSignalStatusValue, out var signalStatusResult))
        {
            // An empty value is stored as null instead of reaching Convert.ToByte, which throws a
            // FormatException on empty text.
            SignalStatus = signalStatusResult.Value == string.Empty ? null : Convert.ToByte(signalStatusResult.Value);
        }
        else
        {
            SignalStatus = null;
        }
    }

    /// <summary>
    /// Both parts are required here: a missing decimal minute returns null, even though
    /// GetCoordinate itself would accept it as 0.
    /// </summary>
    private async Task<CoordinateDMM?> GetLatitudeCoordinate(bool cached)
    {
        var latDegree = (uint?)await GetPropertyValue(nameof(LatitudeDegreeMinute), GpsDataMessage, LatitudeDegreeMinuteValue, cached: cached);
        if (latDegree == null)
        {
            return null;
        }
        
        // The decimal part is read only after the degree-minute part has been found.
        var latMin = (uint?)await GetPropertyValue(nameof(LatitudeDecimalMinute), GpsDataMessage, LatitudeDecimalMinuteValue, cached: cached);
        if (latMin == null)
        {
            return null;
        }

        return GetCoordinate(latDegree, latMin);
    }

    private async Task<CoordinateDMM?> GetLongitudeCoordinate(bool cached)
    {
        var lngDegree = (uint?)await GetPropertyValue(nameof(LongitudeDegreeMinute), GpsDataMessage, LongitudeDegreeMinuteValue, cached: cached);
        if (lngDegree == null)
        {
            return null;
        }

        var lngMin = (uint?)await GetPropertyValue(nameof(LongitudeDecimalMinute), GpsDataMessage, LongitudeDecimalMinuteValue, cached: cached);
        if (lngMin == null)
        {
            return null;
        }

        return GetCoordinate(lngDegree, lngMin);
    }
}
