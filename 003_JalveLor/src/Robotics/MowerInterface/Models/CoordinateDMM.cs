using System.Globalization;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// A coordinate in whole degrees and decimal minutes; the hemisphere is kept apart, as a cardinal point.
    /// </summary>
    public class CoordinateDMM
    {
        public CoordinateDMM(uint degree, double minute)
        {
            Degree = degree;
            Minute = minute;
        }

        public uint Degree { get; }

        public double Minute { get; }

        /// <summary>
        /// Degrees with the minutes as their fraction, e.g. 57° 30.0' gives 57.5.
        /// </summary>
        public double DecimalCoordinate => Degree + Minute / 60;

        /// <summary>
        /// E.g. 57°30.1234'N; the letter is N/S for a latitude and E/W for a longitude.
        /// </summary>
        public string GetDMMString(GeoCoordinate geoCoordinate, CardinalPoints cardinalPoint)
        {
            var hemisphere = geoCoordinate == GeoCoordinate.Latitude
                ? cardinalPoint is CardinalPoints.NorthEast or CardinalPoints.NorthWest ? "N" : "S"
                : cardinalPoint is CardinalPoints.NorthEast or CardinalPoints.SouthEast ? "E" : "W";
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1:0.0000}'{2}", Degree, Minute, hemisphere);
        }
    }
}
