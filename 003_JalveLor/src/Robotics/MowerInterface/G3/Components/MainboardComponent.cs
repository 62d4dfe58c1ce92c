using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3.Components;

/// <summary>
/// Main board info from the mower information message, plus the device type, variant and group
/// it carries and the classic-model flag.
/// </summary>
public class MainboardComponent : ComponentBoardBase, IMainBoardComponent
{
    private const string MowerInformationMessage = "DeviceInformation.GetMowerInformation()";
    private const string ClassicModelMessage = "DeviceInformation.GetIsClassicModel()";
    private const string DeviceTypeValue = "mowerDeviceType";
    private const string DeviceVariantValue = "mowerVariantType";
    private const string DeviceGroupValue = "deviceTypeGroup";
    private const string ClassicModelValue = "isClassicModel";

    public MainboardComponent(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        sendHelper, cacheEnabled, expiresAfter,
        MowerInformationMessage,
        "mainBoardPCBASerialNo", "mainBoardType", "mainBoardProdTime", "mowerApplicSwVer", "mowerApplicSwType",
        "mowerBootSwVer", "mowerBootSwType")
    {
    }

    [CacheInclude]
    protected byte? DeviceType { get; set; }

    [CacheInclude]
    protected byte? DeviceVariant { get; set; }

    [CacheInclude]
    protected byte? DeviceGroup { get; set; }

    [CacheInclude]
    protected bool? IsClassicModel { get; set; }

    public async Task<byte?> GetDeviceType(bool cached = true) =>
        await GetPropertyValue<byte?>(nameof(DeviceType), MowerInformationMessage, DeviceTypeValue, null, cached);

    public async Task<byte?> GetDeviceVariant(bool cached = true) =>
        await GetPropertyValue<byte?>(nameof(DeviceVariant), MowerInformationMessage, DeviceVariantValue, null, cached);

    public async Task<byte?> GetDeviceGroup(bool cached = true) =>
        await GetPropertyValue<byte?>(nameof(DeviceGroup), MowerInformationMessage, DeviceGroupValue, null, cached);

    /// <summary>
    /// Null when either value could not be read.
    /// </summary>
    public async Task<DeviceTypeAndVariant> GetDeviceTypeAndVariant(bool cached = true)
    {
        var type = await GetDeviceType(cached);
        var variant = await GetDeviceVariant(cached);
        return type == null || variant == null ? null : new DeviceTypeAndVariant(type.Value, variant.Value);
    }

    /// <summary>
    /// Whether the mower reports itself as a classic model; null when the mower does not answer.
    /// </summary>
    public async Task<bool?> GetIsClassicModel(bool cached = true) =>
        await GetPropertyValue<bool?>(nameof(IsClassicModel), ClassicModelMessage, ClassicModelValue, null, cached);

    /// <summary>
    /// The type, variant and group come in the same reply as the board info, so they are cached
    /// from it too; a missing key clears its value to null.
    /// </summary>
    public override async Task<IDictionary<string, ResponseValue>> RenewComponentInfoCache()
    {
        var response = await base.RenewComponentInfoCache();
        DeviceType = response.TryGetValue(DeviceTypeValue, out var type) ? Convert.ToByte(type.Value) : null;
        DeviceVariant = response.TryGetValue(DeviceVariantValue, out var variant) ? Convert.ToByte(variant.Value) : null;
        DeviceGroup = response.TryGetValue(DeviceGroupValue, out var group) ? Convert.ToByte(group.Value) : null;
        return response;
    }
}
