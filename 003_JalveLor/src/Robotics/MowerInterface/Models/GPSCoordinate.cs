namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// A position in decimal degrees.
    /// </summary>
    public class GPSCoordinate
    {
        public float Latitude { get; set; }

        public float Longitude { get; set; }
    }
}
