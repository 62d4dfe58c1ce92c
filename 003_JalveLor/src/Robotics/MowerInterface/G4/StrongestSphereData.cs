namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The strongest radar reflection found within a sphere: its position, signal to noise ratio and noise.
    /// </summary>
    public class StrongestSphereData
    {
        public int XCoordinate { get; set; }

        public int YCoordinate { get; set; }

        public int ZCoordinate { get; set; }

        public ushort Snr { get; set; }

        public ushort Noise { get; set; }
    }
}
