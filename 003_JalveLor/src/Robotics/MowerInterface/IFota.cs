/*
 * Declares the update contract: status reads that take a cached flag and may return null, plus
 * commands (check, apply, invalidate, transfer) that each report success as a bool.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     The FOTA interface
/// </summary>
public interface IFota
{
    public Task<bool?> GetIsAvailable(bool cached = true);
    public Task<bool?> GetIsEnabled(bool cached = true);
    public Task<bool?> GetIsRestricted(bool cached = true);
    public Task<bool> CheckForUpdate();
    public Task<bool> ApplyUpdate();
    public Task<bool> InvalidateUpdate();
    public Task<bool> StartTransfer();
    public Task<FotaState> GetState(bool cached = true);
    public Task<FotaConnectionStatus> GetConnectionStatus(bool cached = true);
    public Task<bool> SetBundleNotFoundState(bool bundleNotFound);
    /// <summary>
    /// The only read here with no cached parameter.
    /// </summary>
    public Task<FotaBackendEnvironment> GetBackendEnvironment();
}
