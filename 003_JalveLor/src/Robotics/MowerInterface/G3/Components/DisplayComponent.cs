/*
 * Reads the display board's identification through the shared board base, using its own command
 * and keys. A board type reported as 0.0 is replaced when the main board shows a known
 * combination. Both the board id getter and the cache refresh pass the parsed value through
 * CorrectClassicBoardTypes, which consults the main board through MowerInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3.Components;

public class DisplayComponent : ComponentBoardBase
{
    /// <summary>
    /// May be null; in that case board types are never corrected.
    /// </summary>
    private readonly MowerInfo _mowerInfo;

    public DisplayComponent(MowerInfo mowerInfo, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        sendHelper, cacheEnabled, expiresAfter,
        "DeviceInformation.GetMmiInformation()",
        "MMIBoardPCBASerialNo", "MMIBoardType", "MMIBoardProdTime", "MMISwVer", "MMISwType", "MMIBootSwVer",
        "MMIBootSwType")
    {
        _mowerInfo = mowerInfo;
    }

    /// <summary>
    /// [Bugfix] Fix for mowers 21.1 and 11.3 due to G3 reporting 0'0 as BoardType
    /// </summary>
    /// <returns></returns>
    public new async Task<Version> GetBoardId(bool cached = true)
    {
        // This hides the base method rather than overriding it, so calls through IComponentInfo or
        // a ComponentBoardBase reference still get the uncorrected value.
        var value = (Version) await GetPropertyValue(nameof(BoardId), ComponentBoardInfoMessage, BoardIdValue, null, cached, true);
        // Writes the corrected id back into the cached property so that later cached reads see it.
        BoardId = await CorrectClassicBoardTypes(value);
        return BoardId;
    }

    /// <summary>
    /// [Bugfix] Fix for mowers 21.1 and 11.3 due to G3 reporting 0'0 as BoardType
    /// </summary>
    public override async Task<IDictionary<string, ResponseValue>> RenewComponentInfoCache()
    {
        // The base call must run first because it sets SoftwareType, which the correction reads,
        // before BoardId is overwritten below.
        var response = await base.RenewComponentInfoCache();

        if (response.TryGetValue(BoardIdValue, out var boardIdValue))
        {
            BoardId = await CorrectClassicBoardTypes(string.IsNullOrEmpty(boardIdValue.DescriptiveValue)
                ? null
                : new(boardIdValue.DescriptiveValue));
        }
        else
            BoardId = null;
        
        return response;
    }

    private async Task<Version> CorrectClassicBoardTypes(Version value)
    {
        if (value == null)
            return null;

        if (_mowerInfo == null)
            return value;

        // Trace: display board 0.0 with display software type 32.2 goes on to the main board
        // lookup, while a display board of 1.0 returns unchanged.
        if (value.CompareTo(new Version(0,0)) == 0 && SoftwareType.CompareTo(new Version(32,2)) == 0)
        {
            // Passing false forces fresh reads from the main board instead of its cache.
            var mainSoftwareType = await ((MainboardComponent)_mowerInfo.MainBoardComponentInfo).GetSoftwareType(false);
            var mainBoardType = await _mowerInfo.MainBoardComponentInfo.GetBoardId(false);
            if (mainSoftwareType == null || mainBoardType == null)
                return value;

            // A main board software type of 31.4 with main board 20.4 is mapped to 21.1; any other
            // pair keeps 0.0.
            if (mainSoftwareType.CompareTo(new Version(31, 4)) == 0 && mainBoardType.CompareTo(new Version(20, 4)) == 0)
                return new Version(21, 1);
        }

        return value;
    }
}
