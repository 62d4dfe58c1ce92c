using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Identity and version details of a board; each value is null if unavailable.
    /// </summary>
    public interface IComponentInfo
    {
        /// <summary>
        /// Same stuff as in Model (MowerName) - parent. Not important really.
        /// </summary>
        /// <returns>The board ID.</returns>
        public Task<Version> GetBoardId(bool cached = true);

        /// <summary>
        /// The board's serial number, held as a 64-bit value.
        /// </summary>
        public Task<ulong?> GetSerialNumber(bool cached = true);

        public Task<DateTime?> GetProductionDate(bool cached = true);

        /// <summary>
        /// Non-public.
        /// </summary>
        public Task<string> GetBootSoftwareType(bool cached = true);

        /// <summary>
        /// Non-public.
        /// </summary>
        /// <returns>Version string that is not publically accessible.</returns>
        public Task<string> GetSoftwareVersion(bool cached = true);

        /// <summary>
        /// Whether the boot image is valid; null when it cannot be read.
        /// </summary>
        public Task<bool?> IsBootValid(bool cached = true);
        /// <summary>
        /// The board's unique ID; this call is never cached.
        /// </summary>
        public Task<string> GetUId();
    }
}
