/*
 * Extends the board base for the main board with model and device group queries. It pairs the main
 * board with a MainInstallerComponent built from a second node. Each identity override first
 * queries the main node and repeats the same query on the installer node only when that result is
 * null. GetDeviceTypeAndVariant reads both model keys from a single ExecFunction call, so both
 * bytes come from the same response.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class MainBoardComponent : ComponentBoardBase, IMainBoardComponent
{
    private const string GetModelMessage = "System.GetModel()";
    private const string GetDeviceGroupMessage = "System.GetDeviceGroup()";
    private const string DeviceTypeValue = "deviceType";
    private const string DeviceVariantValue = "deviceVariant";

    /// <summary>
    /// This is the same node as the base MowerNode, kept here with its concrete MowerNode type for
    /// the model and group requests.
    /// </summary>
    private readonly MowerNode _mainNode;
    private readonly ComponentBoardBase _mainInstallerBoardBase;
    public MainBoardComponent(MowerNode mainNode, MowerNode mainInstallerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        mainNode,
        sendHelper
    )
    {
        _mainNode = mainNode;
        // Built from the installer node and used only as the fallback source for the overridden
        // identity queries.
        _mainInstallerBoardBase = new MainInstallerComponent(mainInstallerNode, sendHelper, cacheEnabled, expiresAfter);
    }

    public async Task<byte?> GetDeviceType(bool cached = true) => await SendHelper.Get<byte?>(GetModelMessage, DeviceTypeValue, _mainNode);

    public async Task<byte?> GetDeviceVariant(bool cached = true) => await SendHelper.Get<byte?>(GetModelMessage, DeviceVariantValue, _mainNode);

    public async Task<DeviceTypeAndVariant?> GetDeviceTypeAndVariant(bool cached = true)
    {
        var response = await SendHelper.ExecFunction(GetModelMessage, _mainNode);
        // A failed call, or a missing key in either field, gives null rather than a half-filled
        // pair.
        if (response.Failed)
            return null;

        if (response.TryGetValue(DeviceTypeValue, out var deviceTypeValue) == false ||
            response.TryGetValue(DeviceVariantValue, out var deviceVariantValue) == false)
            return null;

        return new DeviceTypeAndVariant((byte)deviceTypeValue.TypedValue, (byte)deviceVariantValue.TypedValue);
    }

    public async Task<byte?> GetDeviceGroup(bool cached = true) => await SendHelper.Get<byte?>(GetDeviceGroupMessage, "group", _mainNode);

    public override async Task<UInt64?> GetSerialNumber(bool cached = true)
    {
        var serialNumber = await base.GetSerialNumber(cached);
        // The installer node is queried only when the main node returns null.
        return serialNumber ?? await _mainInstallerBoardBase.GetSerialNumber(cached);
    }

    public override async Task<Version?> GetBoardId(bool cached = true)
    {
        var boardId = await base.GetBoardId(cached);
        return boardId ?? await _mainInstallerBoardBase.GetBoardId(cached);
    }

    public override async Task<string?> GetBootSoftwareType(bool cached = true)
    {
        var version = await base.GetBootSoftwareType(cached);
        return version ?? await _mainInstallerBoardBase.GetBootSoftwareType(cached);
    }

    public override async Task<DateTime?> GetProductionDate(bool cached = true)
    {
        var productionDate = await base.GetProductionDate(cached);
        return productionDate ?? await _mainInstallerBoardBase.GetProductionDate(cached);
    }

    public override async Task<string?> GetSoftwareVersion(bool cached = true)
    {
        var version = await base.GetSoftwareVersion(cached);
        return version ?? await _mainInstallerBoardBase.GetSoftwareVersion(cached);
    }

    public override async Task<string?> GetUId()
    {
        var uid = await base.GetUId();
        // base.GetUId calls the virtual getters, so here it already uses the overridden getters
        // and their per-field fallback. The serial and the date can therefore come from different
        // nodes. The installer's own GetUId is tried only if the result is still null.
        return uid ?? await _mainInstallerBoardBase.GetUId();
    }

    public override async Task<bool?> IsBootValid(bool cached = true)
    {
        var valid = await base.IsBootValid(cached);
        // Null from base means no version string came back from the main node, so the installer
        // node's answer is used.
        return valid ?? await _mainInstallerBoardBase.IsBootValid(cached);
    }
}
