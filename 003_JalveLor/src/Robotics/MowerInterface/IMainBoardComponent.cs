/*
 * Adds type, variant and group reads to component info, each with a cached flag.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

public interface IMainBoardComponent : IComponentInfo
{
    public Task<byte?> GetDeviceType(bool cached = true);

    public Task<byte?> GetDeviceVariant(bool cached = true);

    /// <summary>
    /// Returns type and variant together in one result.
    /// </summary>
    public Task<DeviceTypeAndVariant> GetDeviceTypeAndVariant(bool cached = true);

    public Task<byte?> GetDeviceGroup(bool cached = true);
}
