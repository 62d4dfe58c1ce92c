/*
 * Holds the boundary corridor width, matched by its property name because it has no JsonProperty.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class CorridorSettings
    {
        public int BoundaryCorridorWidth { get; set; }
    }
}
