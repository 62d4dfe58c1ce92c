/*
 * Selects Latitude (0) or Longitude (1) of a position.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GeoCoordinate
    {
        Latitude,
        Longitude
    }
}
