/*
 * Reads geofence data from the main node: whether positioning is available, the fence centre as
 * raw latitude and longitude, and the protection radius. The DMS getters build on the raw
 * coordinate getters, scaling their values down by 1e7 into degrees before formatting. Sensitivity
 * and time spent outside the fence are not provided here and throw NotImplementedException.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Geofence : NoCacheComponentBase, IGeofence, ISmartComponent
    {
        private const string GetGeofenceCurrentPositionMessage = "GeoFence.GetCenterPosition()";
        private const string GetGpsIsAvailableMessage = "Position.GetAvailable()";
        private const string GetGeoFenceRadiusMessage = "GeoFence.GetRadius()";
        
        private const string PositionLatitudeValue = "latitude";
        private const string PositionLongitudeValue = "longitude";
        private const string ProtectionRadiusValue = "radius";
        private const string AvailableValue = "available";

        /// <summary>
        /// Every request in this class is addressed to this node.
        /// </summary>
        private readonly MowerNode _mainNode;

        public Geofence(SendHelper sendHelper, bool cacheEnabled, System.TimeSpan expiresAfter, MowerNode mainNode) : base(sendHelper)
        {
            _mainNode = mainNode;
        }
        
        public async Task<bool> CheckExists(bool cached = true)
        {
            // Asks the positioning availability request rather than a geofence request. A null
            // reply counts as no geofence support.
            var result = await SendHelper.Get<bool?>(GetGpsIsAvailableMessage, AvailableValue, mowerNode: _mainNode)
                                    .ConfigureAwait(false);

            return result ?? false;
        }
        
        public async Task<double?> GetLatitude(bool cached = true)
        {
            // Returns the fence centre latitude as delivered, still scaled by 1e7; GetDmsLatitude
            // does the conversion to degrees.
            return await SendHelper.Get<double?>(GetGeofenceCurrentPositionMessage, PositionLatitudeValue, mowerNode: _mainNode)
                                   .ConfigureAwait(false);
        }

        public async Task<double?> GetLongitude(bool cached = true)
        {
            return await SendHelper.Get<double?>(GetGeofenceCurrentPositionMessage, PositionLongitudeValue, mowerNode: _mainNode)
                                   .ConfigureAwait(false);
        }

        public async Task<string?> GetDmsLatitude(bool cached = true)
        {
            var latitude = await GetLatitude();
            if (latitude is null)
                return null;

            // Dividing by 1e7 turns the raw value into degrees, so for example 577000000 becomes
            // 57.7, before CoordinateDMS formats it.
            var dms = new CoordinateDMS(latitude.Value / 1e7);
            return dms.GetDMSString(GeoCoordinate.Latitude);
        }

        public async Task<string?> GetDmsLongitude(bool cached = true)
        {
            var longitude = await GetLongitude();            
            if (longitude is null) 
                return null;

            var dms = new CoordinateDMS(longitude.Value / 1e7);
            return dms.GetDMSString(GeoCoordinate.Longitude);
        }

        public Task<GeofenceSensitivity> GetSensitivity(bool cached = true)
        {
            throw new System.NotImplementedException(); //Only applicable to Olivia
        }

        public async Task<ushort?> GetProtectionAreaRadius(bool cached = true)
        {
            // The radius is returned as the reply's raw unsigned value, with no unit conversion.
            return await SendHelper.Get<ushort?>(GetGeoFenceRadiusMessage, ProtectionRadiusValue, mowerNode: _mainNode)
                                   .ConfigureAwait(false);
        }

        public Task<ushort?> GetSecondsOutsideGeofence(bool cached = true)
        {
            throw new System.NotImplementedException(); // Only applicable to Olivia
        }
    }
}
