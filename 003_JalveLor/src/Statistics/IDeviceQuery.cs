/*
 * Reads device configuration as string pairs, derives identifiers from a configuration, reads a
 * snapshot from default identifiers, and reads parts. SupportsSnapshot flags snapshot support; the
 * async reads take a CancellationToken, while GetIdentifiers and Abort are synchronous.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Statistics;
using JalveLor.Cpms;

namespace JalveLor.Statistics
{
    public interface IDeviceQuery
    {
        bool SupportsSnapshot { get; }
        Dictionary<string, string> GetIdentifiers(IReadOnlyDictionary<string, string> configuration);
        Task<Dictionary<string, string>> ReadConfigurationAsync(CancellationToken cancel);
        Task<SnapshotModel> ReadSnapshotAsync(IReadOnlyDictionary<string, string> defaultIdentifiers, CancellationToken cancel);
        Task<IEnumerable<Part>> ReadPartsAsync(CancellationToken cancel);
        void Abort();
    }
}
