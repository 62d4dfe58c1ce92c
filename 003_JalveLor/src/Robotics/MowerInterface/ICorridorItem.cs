/*
 * Describes one indexed corridor entry: its loop wire, minimum and maximum distance to the wire,
 * wire-in-guide state and auto-distance flag.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface
{
    public interface ICorridorItem
    {
        public byte Index { get; }

        public Task<bool> CheckItemExists(bool cached = true);

        public Task<byte?> GetLoopWire(bool cached = true);
        /// <summary>
        /// Distances are signed bytes, so each ranges from -128 to 127, or null.
        /// </summary>
        public Task<sbyte?> GetMinimumDistanceToWire(bool cached = true);
        public Task<sbyte?> GetMaximumDistanceToWire(bool cached = true);
        public Task<WireInGuideState> GetWireInGuideCorridor(bool cached = true);
        public Task<bool?> GetAutoDistanceEnabled(bool cached = true);
    }
}
