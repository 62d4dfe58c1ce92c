/*
 * Stores and reads device access key values, each keyed by a fingerprint dictionary and a
 * DeviceAccessKey kind; CanLookup reports whether a given kind is supported.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Devices;

namespace JalveLor.AlleZo
{
    public interface IAccessKeyStorage
    {
        Task<bool> SetAccessKeyAsync(IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, string value, CancellationToken cancel);
        
        Task<string> GetAccessKeyAsync(IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, CancellationToken cancel);
        
        bool CanLookup(DeviceAccessKey type);
    }
}
