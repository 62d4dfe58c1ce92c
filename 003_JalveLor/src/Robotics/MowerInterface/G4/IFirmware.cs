/*
 * Installer extraction, installer state, invalidation, config application and market config
 * toggles. Most operations report success as Task<bool>; InstallerDone, InstallerInErrorState and
 * GetSwUpdateRequired return bool?, allowing a null outcome, and the first two default to cached =
 * true.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IFirmware
    {
        Task<bool> CanExtractInstaller();

        Task<bool> ExtractInstaller(int timeoutMs);

        Task<bool?> InstallerDone(bool cached = true);

        Task<bool?> InstallerInErrorState(bool cached = true);

        Task<bool> InvalidateInstaller();

        Task<bool> ApplySystemConfig();

        Task<bool> ApplyModelConfig();

        Task<bool> ApplyAllConfigs();

        bool IsSecureConfigAvailable();

        Task<bool?> GetSwUpdateRequired();

        Task<bool> SetMarketConfigEnabled(int group, int type, int variant, bool enabled);
    }
}
