namespace Robotics.ConsumerProgramming.Models
{
    /// <summary>
    /// What AlleZoService reads from a connected mower; the bundle request and the update page
    /// are built from it.
    /// </summary>
    public class MowerInfo
    {
        public uint SerialNumber { get; set; }
        public int DeviceType { get; set; }
        public int DeviceVariant { get; set; }
        public List<string> BoardTypes { get; set; } = new();
        public bool IsClassic { get; set; }
        public string? SoftwarePackageVersion { get; set; }
    }
}
