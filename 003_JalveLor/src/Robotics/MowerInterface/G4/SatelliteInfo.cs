/*
 * Holds one satellite's data as filled from a GnssSatInfo reply: system, identifier, azimuth,
 * elevation and signal quality.
 */
namespace JalveLor.Robotics.MowerInterface.G4
{
  public class SatelliteInfo
  {
    public JalveLor.Robotics.MowerInterface.Enumerations.GnssType GnssId { get; set; } 
    public int SatelliteIdentifier { get; set; }
    public int Azimuth { get; set; }
    public int Elevation { get; set; }
    public JalveLor.Robotics.MowerInterface.Enumerations.GnssSignalQualityIndicator SignalQualityIndicator { get; set; } 
  }
}
