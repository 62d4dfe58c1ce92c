using System;
using System.Globalization;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// A coordinate in decimal degrees split into degrees, minutes and seconds; a negative value is south or west.
    /// </summary>
    public class CoordinateDMS
    {
        private readonly double _decimalDegrees;

        public CoordinateDMS(double decimalDegrees)
        {
            _decimalDegrees = decimalDegrees;
            var absolute = Math.Abs(decimalDegrees);
            Degree = (int)absolute;
            Minute = (int)((absolute - Degree) * 60);
            Second = (int)((absolute - Degree - Minute / 60.0) * 3600);
        }

        public int Degree { get; }

        public int Minute { get; }

        public int Second { get; }

        /// <summary>
        /// E.g. 59°19'45.7"N for 59.32936 as a latitude.
        /// </summary>
        public string GetDMSString(GeoCoordinate geoCoordinate)
        {
            var seconds = (Math.Abs(_decimalDegrees) - Degree - Minute / 60.0) * 3600;
            var hemisphere = geoCoordinate == GeoCoordinate.Latitude
                ? _decimalDegrees < 0 ? "S" : "N"
                : _decimalDegrees < 0 ? "W" : "E";
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2:0.0}\"{3}", Degree, Minute, seconds, hemisphere);
        }
    }
}
