/*
 * Reads satellite-positioning data and site map file names for a mower, choosing for each request
 * which command and node to use. Position, satellite count, fix and HDOP readings first try the
 * newer Gnss PVT or HDOP command on the com board. If that is not listed, they try the older
 * all-data command there, and last the newer command without a node. GetSignalStatus combines two
 * of these, grading HDOP only once the fix status is a 3D fix. Map file names and the availability
 * check go to the main node, and the ready state comes from a mower-state delegate. The
 * constructor also builds a Geofence component that shares the same SendHelper and main node.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Gps : NoCacheComponentBase, IGPS, IComponentReady, ISmartComponent
    {
        private const string GetAllGpsDataMessage = "Gnss.GetAllData()";
        private const string GetGpsIsAvailableMessage = "Position.GetAvailable()";
        private const string GetSiteFileMapMessage = "SiteMap.GetSiteMapFilename()";
        private const string GetGeneratedMapFileNameMessage = "SiteMap.GetGeneratedMapFilename()";
        private const string GetLegacyGeneratedMapFileNameMessage = "SiteMap.GetSiteMapFilename()";
        private const string GetNavigationMapFileNameMessage = "SiteMap.GetNavigationMapFilename()";
        private const string GetZoneMapFileNameMessage = "SiteMap.GetZoneMapFilename()";
        private const string GetAllGpsDataNewMessage = "Gnss.GetPvtData()";
        private const string GetHdopMessage = "Gnss.GetGpsHdop()";
        private const string GetLocalPositionOriginMessage = "LocalPosition.GetOrigin()";

        private const string GetHdopMessageCheck = "GetGpsHdop";
        private const string GetAllGpsDataNewMessageCheck = "GetPvtData";

        private const string GnssFamily = "Gnss";

        private const string AvailableValue = "available";
        private const string NumSatUsedValue = "numSatUsed";
        private const string HdopValue = "gpsHdop";
        private const string FixValue = "gpsFix";
        private const string PositionLatitudeValue = "latitude";
        private const string PositionLongitudeValue = "longitude";
        private const string MapFileNameValue = "path";

        private readonly MowerNode _mainNode;

        /// <summary>
        /// This node carries the Gnss commands, and most position reads are sent here.
        /// </summary>
        private readonly MowerNode _comBoardNode;

        /// <summary>
        /// Called on each GetReadyState to get the current mower state; nothing from it is kept
        /// between calls.
        /// </summary>
        private readonly Func<Task<MowerState>> _mowerStateFunc;

        public Gps(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode mainNode,
                   MowerNode comBoardNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _mowerStateFunc = mowerStateFunc;
            _mainNode = mainNode;
            _comBoardNode = comBoardNode;
            // The geofence component shares this SendHelper and main node, so both read
            // positioning availability through the same request.
            Geofence = new Geofence(sendHelper, cacheEnabled, expiresAfter, mainNode);
        }

        public IGeofence Geofence { get; }
        
        public async Task<bool> CheckExists(bool cached = true)
        {
            // Reads the value as a non-nullable bool, unlike Geofence.CheckExists, which maps a
            // null reply to false.
            return await SendHelper.Get<bool>(GetGpsIsAvailableMessage, AvailableValue, mowerNode: _mainNode)
                                    .ConfigureAwait(false);
        }
        
        public Task<byte?> GetSignalQuality(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public async Task<byte?> GetNumberOfSatellites(bool cached = true)
        {
            byte? result;
            // First choice is the com board listing GetPvtData in the Gnss family. This check uses
            // the family and bare command name, whereas the check below uses the full all-data
            // request plus the value key.
            if (SendHelper.CommandExists(GnssFamily, GetAllGpsDataNewMessageCheck, _comBoardNode))
            {
                // Gnss.GetPvtData() is only on chalmers and mower 26+ on old chalmers
                result = await SendHelper.Get<byte?>(
                    GetAllGpsDataNewMessage, NumSatUsedValue, _comBoardNode).ConfigureAwait(false);
            }
            else
            {
                // Second choice is the older all-data request on the com board, used if it offers
                // the satellite-count key.
                if (SendHelper.CommandExists(GetAllGpsDataMessage, NumSatUsedValue, mowerNode: _comBoardNode))
                {
                    result = await SendHelper.Get<byte?>(
                        GetAllGpsDataMessage, NumSatUsedValue, _comBoardNode).ConfigureAwait(false);
                }
                else
                {
                    // Last resort is the PVT request sent without naming a node.
                    result = await SendHelper.Get<byte?>(GetAllGpsDataNewMessage, NumSatUsedValue).ConfigureAwait(false);
                }
            }
            // Counts above 20 are capped, so 23 satellites is reported as 20. A null reading fails
            // the comparison and is returned unchanged.
            if (result > 20)
                return 20;
            if (result < 0)
                return 0;
            return result;
        }

        public Task<ushort?> GetHorizontalDop(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public Task<CardinalPoints> GetCardinalDirection(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public async Task<double?> GetLongitude(bool cached = true)
        {
            double? longitude;
            // Uses the same three-step choice as GetNumberOfSatellites, reading the longitude key,
            // and returns the value unscaled.
            if (SendHelper.CommandExists(GnssFamily, GetAllGpsDataNewMessageCheck, _comBoardNode))
            {
                // Gnss.GetPvtData() is only on chalmers and mower 26+ on old chalmers
                longitude = await SendHelper.Get<double?>(GetAllGpsDataNewMessage, PositionLongitudeValue, _comBoardNode).ConfigureAwait(false);
            }
            else
            {
                if (SendHelper.CommandExists(GetAllGpsDataMessage, PositionLongitudeValue, mowerNode: _comBoardNode))
                {
                    longitude = await SendHelper.Get<double?>(GetAllGpsDataMessage, PositionLongitudeValue, _comBoardNode).ConfigureAwait(false);
                }
                else
                {
                    longitude = await SendHelper.Get<double?>(GetAllGpsDataNewMessage, PositionLongitudeValue).ConfigureAwait(false);
                }
            }
            return longitude;
        }

        public async Task<double?> GetLatitude(bool cached = true)
        {
            double? latitude;
            // Mirrors GetLongitude for the latitude key.
            if (SendHelper.CommandExists(GnssFamily, GetAllGpsDataNewMessageCheck, _comBoardNode))
            {
                // Gnss.GetPvtData() is only on chalmers and mower 26+ on old chalmers
                latitude = await SendHelper.Get<double?>(GetAllGpsDataNewMessage, PositionLatitudeValue, _comBoardNode).ConfigureAwait(false);
            }
            else
            {
                if (SendHelper.CommandExists(GetAllGpsDataMessage, PositionLatitudeValue, mowerNode: _comBoardNode))
                {
                    latitude = await SendHelper.Get<double?>(GetAllGpsDataMessage, PositionLatitudeValue, _comBoardNode).ConfigureAwait(false);
                }
                else
                {
                    latitude = await SendHelper.Get<double?>(GetAllGpsDataNewMessage, PositionLatitudeValue).ConfigureAwait(false);
                }
            }
            return latitude;
        }

        public async Task<GPSCoordinate?> GetLocalPositionOrigin()
        {
            // Fetches every value of the origin reply at once and picks the two coordinate keys
            // from it.
            var result = await SendHelper.GetAll(GetLocalPositionOriginMessage).ConfigureAwait(false);
            // The non-short-circuit & runs both lookups, and the origin is built only when both
            // keys exist.
            if (result.TryGetValue(PositionLatitudeValue, out var mowerLat) &
                result.TryGetValue(PositionLongitudeValue, out var mowerLon))
            {
                // latitude and longitude are delivered multiplied with 10,000,000
                // So we need to divide here to provide friendly readings in Diagnostics
                if (mowerLat.TypedValue is int lat && mowerLon.TypedValue is int lon)
                {
                    // Both values must be ints, and dividing by 1e7f turns 577000000 into 57.7
                    // degrees. If either key is missing or holds another type, the method returns
                    // null.
                    return new GPSCoordinate
                    {
                        Latitude = lat / 1e7f,
                        Longitude = lon / 1e7f
                    };
                }
            }

            return null;
        }

        public async Task<string> GetDmsLongitude(bool cached = true)
        {
            var longitude = await GetLongitude();
            if (longitude is null)
                return null;

            // Applies the same 1e7 scaling from raw longitude to degrees before DMS formatting; a
            // null longitude returns null.
            var dms = new CoordinateDMS(longitude.Value / 1e7);
            return dms.GetDMSString(GeoCoordinate.Longitude);
        }

        public async Task<string> GetDmsLatitude(bool cached = true)
        {
            var latitude = await GetLatitude();
            if (latitude is null)
                return null;

            var dms = new CoordinateDMS(latitude.Value / 1e7);
            return dms.GetDMSString(GeoCoordinate.Latitude);
        }

        public Task<ushort?> GetXPosition(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public Task<ushort?> GetYPosition(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public Task<GpsComponentType> GetComponentType(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public Task<byte?> GetCoveragePercentage(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public Task<GpsNavigationStatus> GetNavigationStatus(bool cached = true)
        {
            throw new NotImplementedException();
        }

        public async Task<GpsSignalStatus> GetSignalStatus(bool cached = true)
        {
            // Any fix other than 3D, including a 2D fix or no reply, short-circuits to
            // Unavailable, so HDOP is read only when a full fix exists.
            if (await GetGpsFixStatus() != GpsFixStatus.ThreeDFix)
            {
                return GpsSignalStatus.Unavailable;
            }

            return await GetGpsSignalStatus();
        }

        public async Task<string?> GetSiteMapFilename()
        {
            // The site map name comes from the main node, not the com board.
            return await SendHelper.GetString(GetSiteFileMapMessage, MapFileNameValue, _mainNode);
        }

        public async Task<string?> GetGeneratedMapFilename()
        {
            // Uses the dedicated generated-map request when the main node can run it. Otherwise it
            // falls back to the legacy request, which is the same string as the site map request,
            // so both getters then return the same path.
            return SendHelper.CanExecuteCommand(GetGeneratedMapFileNameMessage, _mainNode)
                ? await SendHelper.GetString(GetGeneratedMapFileNameMessage, MapFileNameValue, _mainNode)
                : await SendHelper.GetString(GetLegacyGeneratedMapFileNameMessage, MapFileNameValue, _mainNode);
        }

        public async Task<string?> GetZoneMapFilename()
        {
            return await SendHelper.GetString(GetZoneMapFileNameMessage, MapFileNameValue, _mainNode);
        }

        public async Task<string?> GetNavigationMapFilename()
        {
            return await SendHelper.GetString(GetNavigationMapFileNameMessage, MapFileNameValue, _mainNode);
        }

        public async Task<ReadyState> GetReadyState()
        {
            // Starts from Available and adds Locked as a flag, so a locked mower reports Available
            // | Locked rather than a single value.
            var mowerState = await _mowerStateFunc();
            var readyState = ReadyState.Available;
            if (mowerState.Locked)
            {
                readyState |= ReadyState.Locked;
            }

            return readyState;
        }

        /// <summary>
        /// HDOP values 1 to 4 mean a good signal and 5 to 8 a weak one. A value of 0 means no
        /// signal. Values of 9 or above, or no reply, give Unknown.
        /// </summary>
        private async Task<GpsSignalStatus> GetGpsSignalStatus()
        {
            byte? hdop;
            // Follows the same fallback order as the position reads, but the first check looks for
            // GetGpsHdop rather than GetPvtData.
            if (SendHelper.CommandExists(GnssFamily, GetHdopMessageCheck, _comBoardNode))
            {
                hdop = await SendHelper.Get<byte?>(GetHdopMessage, HdopValue, _comBoardNode);
            }
            else
            {
                if (SendHelper.CommandExists(GetAllGpsDataMessage, HdopValue, mowerNode: _comBoardNode))
                {
                    hdop = await SendHelper.Get<byte?>(GetAllGpsDataMessage, HdopValue, _comBoardNode).ConfigureAwait(false);
                }
                else
                {
                    hdop = await SendHelper.Get<byte?>(GetHdopMessage, HdopValue);
                }
            }
            if (hdop.HasValue)
            {
                switch (hdop.Value)
                {
                    case 0:
                        return GpsSignalStatus.NoSignal;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        return GpsSignalStatus.GoodSignal;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        return GpsSignalStatus.WeakSignal;
                }
            }

            return GpsSignalStatus.Unknown;
        }
        
        private async Task<GpsFixStatus> GetGpsFixStatus()
        {
            byte? forceFixSolution;
            // Fix status uses the same request choice as the position reads, this time reading the
            // fix key.
            if (SendHelper.CommandExists(GnssFamily, GetAllGpsDataNewMessageCheck, _comBoardNode))
            {
                forceFixSolution = await SendHelper.Get<byte?>(GetAllGpsDataNewMessage, FixValue, _comBoardNode).ConfigureAwait(false);
            }
            else
            {
                if (SendHelper.CommandExists(GetAllGpsDataMessage, FixValue, mowerNode: _comBoardNode))
                {
                    forceFixSolution = await SendHelper.Get<byte?>(GetAllGpsDataMessage, FixValue, _comBoardNode).ConfigureAwait(false);
                }
                else
                {
                    forceFixSolution = await SendHelper.Get<byte?>(GetAllGpsDataNewMessage, FixValue).ConfigureAwait(false);
                }
            }
            if (forceFixSolution.HasValue)
            {
                // Codes 0 to 5 map to fix states. Any other code, and a null reply below, count as
                // NoFix, which makes GetSignalStatus report Unavailable.
                switch (forceFixSolution.Value)
                {
                    // noFix
                    case 0:
                        return GpsFixStatus.NoFix;
                    // undoReckoning
                    case 1:
                        return GpsFixStatus.DeadReckoning;
                    // twoDFix
                    case 2:
                        return GpsFixStatus.TwoDFix;
                    // threeDFix
                    case 3:
                        return GpsFixStatus.ThreeDFix;
                    // gpsAndDeadReckoning
                    case 4:
                        return GpsFixStatus.GpsDeadReckoning;
                    // timeOnly
                    case 5:
                        return GpsFixStatus.TimeOnly;
                    // invalid
                    default:
                        return GpsFixStatus.NoFix;
                }
            }
            return GpsFixStatus.NoFix;
        }
    }
}
