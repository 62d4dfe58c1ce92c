/*
 * Reads the Bluetooth node's application and boot software versions, caching each through
 * GetPropertyValue with the node passed as the target. Both versions use the swVersion key, but
 * they are read from different messages. CheckExists takes a non-null application version to mean
 * the node is present. RenewCache refreshes both versions by calling the getters with cached set
 * to false.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3;

public class BlueTooth : ComponentBase, IBlueTooth
{
    /// <summary>
    /// The node that every request of this class is addressed to, as supplied by the caller.
    /// </summary>
    private readonly IMowerNode _blueToothNode;
    private const string SoftwareVersionMessage = "LinkManager.GetVersionString()";
    private const string BootVersionMessage = "SwInfo.GetSwVersionStringBoot()";
    private const string SoftwareVersionValue = "swVersion";
    private const string BootVersionValue = "swVersion";

    public BlueTooth(IMowerNode mowerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        sendHelper,
        cacheEnabled,
        expiresAfter
    )
    {
        _blueToothNode = mowerNode;
    }

    [CacheInclude] protected string? SoftwareVersion { get; set; }

    [CacheInclude] protected string? BootVersion { get; set; }

    public async Task<string?> GetSoftwareVersion(bool cached = true) => (string?)await GetPropertyValue(
        nameof(SoftwareVersion),
        SoftwareVersionMessage,
        SoftwareVersionValue,
        _blueToothNode,
        cached
    );

    public async Task<string?> GetBootSoftwareVersion(bool cached = true) => (string?)await GetPropertyValue(
        nameof(BootVersion),
        BootVersionMessage,
        BootVersionValue,
        _blueToothNode,
        cached
    );

    public async Task<bool> CheckExists(bool cached = true) => await GetSoftwareVersion(cached) != null;

    public override async Task RenewCache()
    {
        // Passing false makes each getter skip the cached value, so calling the getters is itself
        // the renewal.
        await GetSoftwareVersion(false);
        await GetBootSoftwareVersion(false);
    }
}
