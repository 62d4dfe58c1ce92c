/*
 * Reads the settings of one guide corridor, chosen by its index, from the mower. Each getter
 * passes the base class's GetPropertyValue four things: the name of a [CacheInclude] backing
 * property, the corridor query built from the index, the field key in the reply, and the caller's
 * cached flag. Raw bytes for wire-in-guide and auto distance are mapped to an enumeration and a
 * nullable bool, and CheckItemExists builds on GetLoopWire.
 */
#pragma warning disable CA1723
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

#pragma warning disable CA2252

/// <summary>
/// The index is stored in Index and also built into the query string, while the cache flag and
/// expiry go to ComponentBase.
/// </summary>
public class CorridorItem(byte index, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : ComponentBase(sendHelper, cacheEnabled, expiresAfter), ICorridorItem {
    private const string LoopWireValue = "loopWire";
    private const string MinDistToWireValue = "minDistToWire";
    private const string MaxDistToWireValue = "maxDistToWire";
    private const string WireInGuideValue = "wireInGuideCorridor";
    private const string AutoDistanceEnableValue = "autoDistanceEnable";
    /// <summary>
    /// All getters share this one query, so index 3 gives "DrivingSettings.GetCorridor(loopWire:3)"
    /// and only the field key differs per value.
    /// </summary>
    private readonly string _corridorItemMessage = $"DrivingSettings.GetCorridor({LoopWireValue}:{index})";

    public byte Index { get; } = index;

    [CacheInclude]
    protected byte? LoopWire { get; set; }

    [CacheInclude]
    protected sbyte? MinDistance { get; set; }

    [CacheInclude]
    protected sbyte? MaxDistance { get; set; }

    [CacheInclude]
    protected byte? WireInGuideState { get; set; }

    [CacheInclude]
    protected byte? AutoDistanceEnabled { get; set; }

    public async Task<bool> CheckItemExists(bool cached = true) {
        // A loop wire that cannot be read counts as the corridor item not existing.
        var loopWire = await GetLoopWire(cached);
        if (!loopWire.HasValue)
            return false;
        if (loopWire == ushort.MaxValue) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gets the loop wire.
    /// </summary>
    /// <returns>The loop wire.</returns>
    public async Task<byte?> GetLoopWire(bool cached = true) {
        return await GetPropertyValue<byte?>(nameof(LoopWire), _corridorItemMessage, LoopWireValue, null, cached);
    }

    public async Task<sbyte?> GetMinimumDistanceToWire(bool cached = true) {
        return await GetPropertyValue<sbyte?>(nameof(MinDistance), _corridorItemMessage, MinDistToWireValue, null, cached);
    }

    public async Task<sbyte?> GetMaximumDistanceToWire(bool cached = true) {
        return await GetPropertyValue<sbyte?>(nameof(MaxDistance), _corridorItemMessage, MaxDistToWireValue, null, cached);
    }

    public async Task<Enumerations.WireInGuideState> GetWireInGuideCorridor(bool cached = true) {
        var rawState = await GetPropertyValue<byte?>(nameof(WireInGuideState), _corridorItemMessage, WireInGuideValue, null, cached);
        // Only raw values 0, 1 and 2 have a meaning, so a missing value (null) or, for example, 5
        // falls to Unknown.
        return rawState switch {
            0 => Enumerations.WireInGuideState.TerminateFollow,
            1 => Enumerations.WireInGuideState.TemporarilyCloser,
            2 => Enumerations.WireInGuideState.DriveOutside,
            _ => Enumerations.WireInGuideState.Unknown
        };
    }

    public async Task<bool?> GetAutoDistanceEnabled(bool cached = true) {
        var rawValue = await GetPropertyValue<byte?>(nameof(AutoDistanceEnabled), _corridorItemMessage, AutoDistanceEnableValue, null, cached);
        // Only 0 and 1 are read as a boolean, and any other byte or a missing value yields null.
        if (rawValue == 0) {
            return false;
        }
        if (rawValue == 1) {
            return true;
        }
        return null;
    }
}
