/*
 * Drives installer extraction and configuration steps on the mower by sending fixed ProtoJSON
 * calls through SendHelper. Extraction targets whichever node answers a version-string probe,
 * preferring the main node over the main installer node. Installer state and invalidation always
 * go to the installer node, while config, fingerprint and update queries always go to the main
 * node. Most methods reduce the response to whether the call failed; the state and update queries
 * return null when no value is read.
 */
#region References

using System.Threading.Tasks;

#endregion

namespace JalveLor.Robotics.MowerInterface.G4;

public class Firmware : NoCacheComponentBase, IFirmware
{
    // Messages (ProtoJSON)
    private const string GetVersionStringMessage = "LinkManager.GetVersionString()";
    private const string ExtractInstallerMessage = "Firmware.ExtractInstaller()";
    private const string InstallerStateMessage = "Installer.GetState()";
    private const string InvalidateInstallerMessage = "Firmware.InvalidateInstaller()";
    private const string ApplyAllConfigsMessage = "System.ApplyAllConfigs()";
    private const string ApplySystemConfigMessage = "System.ApplySystemConfig()";
    private const string ApplyModelConfigMessage = "System.ApplyModelConfig()";
    private const string SetUseFingerprintMessage = "System.SetUseFingerprint(useFingerprint:true)";
    private const string GetUseFingerprintMessage = "System.GetUseFingerPrint()";
    private const string GetSwUpdateRequiredMessage = "System.GetSwUpdateRequired()";
    private const string SetMarketConfigEnabledMessage = "ConfigMan.SetEnabledWithProductType(group:{0}, type:{1}, variant:{2}, enable:{3})";

    // Return values (ProtoJSON)
    private const string InstallerStateValue = "state";
    private const string SwUpdateRequiredValue = "required";

    private readonly MowerNode _mainNode;
        
    private readonly MowerNode _mainInstallerNode;
        
    public Firmware(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstallerNode) : base(sendHelper)
    {
        _mainNode = mainNode;
        _mainInstallerNode = mainInstallerNode;
    }

    /// <summary>
    /// Probes the nodes in the same order as ExtractInstaller, so true means one of them answered
    /// at the time of the probe.
    /// </summary>
    public async Task<bool> CanExtractInstaller()
    {
        // Use main node if it exists
        // If not, check if main installer node exists and use that instead
        var exists = await NodeExists(_mainNode);
        if (!exists)
        {
            exists = await NodeExists(_mainInstallerNode);
        }

        return exists;
    }

    public async Task<bool> ExtractInstaller(int timeoutMs)
    {
        MowerNode mowerNode;
        // Use main node if it exists
        if (await NodeExists(_mainNode))
        {
            mowerNode = _mainNode;
        }
        else if (await NodeExists(_mainInstallerNode))
        {
            mowerNode = _mainInstallerNode;
        }
        else
        {
            return false;
        }

        // The timeout is the caller's, not a fixed value as in the other calls.
        var response = await SendHelper.ExecFunction(ExtractInstallerMessage, mowerNode, timeoutMs);
        return response.Failed is false;
    }
        
    public async Task<bool?> InstallerDone(bool cached = true)
    {
        // The state is read from the installer node. The result is true only when it equals 14,
        // and null when no state was read.
        var state = await SendHelper.Get<byte?>(InstallerStateMessage, InstallerStateValue, _mainInstallerNode);

        return state?.Equals(14);
    }

    public async Task<bool?> InstallerInErrorState(bool cached = true)
    {
        var state = await SendHelper.Get<byte?>(InstallerStateMessage, InstallerStateValue, _mainInstallerNode);
        if (state is null)
        {
            return null;
        }

        // Returns true when the state is 15 or 16, and false for any other value that was read.
        return state == 15 || state == 16;
    }

    public async Task<bool> InvalidateInstaller()
    {
        var response = await SendHelper.ExecFunction(InvalidateInstallerMessage, _mainInstallerNode, 1000);
        return response.Failed is false;
    }

    public async Task<bool> ApplySystemConfig()
    {
        var response = await SendHelper.ExecFunction(ApplySystemConfigMessage, _mainNode, 15000);
        return response.Failed is false;
    }

    public async Task<bool> ApplyModelConfig()
    {
        var response = await SendHelper.ExecFunction(ApplyModelConfigMessage, _mainNode, 15000);
        return response.Failed is false;
    }

    public async Task<bool> ApplyAllConfigs()
    {
        // When the main node supports the combined command, it is used alone. Otherwise the method
        // falls back to the two separate apply calls below.
        if (SendHelper.CanExecuteCommand(ApplyAllConfigsMessage, _mainNode))
        {
            var response = await SendHelper.ExecFunction(ApplyAllConfigsMessage, _mainNode, 15000);
            return response.Failed is false;
        }

        // The non-short-circuit & awaits both calls in order, so the model config is still applied
        // when the system config fails.
        return await ApplySystemConfig() & await ApplyModelConfig();
    }

    public async Task<bool> SetMarketConfigEnabled(int group, int type, int variant, bool enabled)
    {
        // The bool is formatted as True or False, and the integers as plain decimals.
        var response = await SendHelper.ExecFunction(string.Format(SetMarketConfigEnabledMessage, group, type, variant, enabled), _mainNode, 15000);
        return response.Failed is false;
    }

    /// <summary>
    /// Sends the same model-config message as ApplyModelConfig.
    /// </summary>
    public async Task<bool> ApplyConfig()
    {
        var response = await SendHelper.ExecFunction(ApplyModelConfigMessage, _mainNode, 15000);
        return response.Failed is false;
    }

    public async Task<bool> UseFingerprint()
    {
        var response = await SendHelper.ExecFunction(SetUseFingerprintMessage, _mainNode, 1000);
        return response.Failed is false;
    }

    public bool IsSecureConfigAvailable()
    {
        // Decided only by whether the main node can execute the get-fingerprint command, not by
        // the fingerprint setting itself.
        return SendHelper.CanExecuteCommand(GetUseFingerprintMessage, _mainNode);
    }

    public async Task<bool?> GetSwUpdateRequired()
    {
        return await SendHelper.Get<bool?>(GetSwUpdateRequiredMessage, SwUpdateRequiredValue, _mainNode);
    }

    private async Task<bool> NodeExists(IMowerNode mowerNode)
    {
        var versionStringResponse = await SendHelper.ExecFunction(GetVersionStringMessage, mowerNode);
        return versionStringResponse.Failed is false;
    }
}
