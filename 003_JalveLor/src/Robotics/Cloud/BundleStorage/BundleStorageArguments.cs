/*
 * Builds the query string for a bundle storage listing request from optional filters.
 * GetFormattedUrlArguments collects one "key=value" item per set filter in a fixed order and
 * appends count last. It then joins the items with "?" before the first and "&" before each later
 * one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JalveLor.Bundle;

namespace JalveLor.Robotics.Cloud.BundleStorage;

public class BundleStorageArguments
{
    /// <summary>
    /// Page size used unless a caller sets Count; it is always sent.
    /// </summary>
    public const int DefaultBundlesCount = 50;

    public int? DeviceType { get; set; }
    public int? DeviceVariant { get; set; }
    public int? DeviceGroup { get; set; }
    public DateTime? OlderThan { get; set; }
    public string FromBundle { get; set; }
    public string Branch { get; set; }
    public BundleState[] BundleStates { get; set; }
    public string[] Tags { get; set; }
    public string Version { get; set; }
    public string SwPkgVersion { get; set; }

    public int Count { get; set; } = DefaultBundlesCount;

    public long? ChangedSinceTimestamp { get; set; }

    public string GetFormattedUrlArguments()
    {
        var arguments = new List<string>();

        // The pattern "is > 0" drops null, zero and negative ids, so a DeviceType of 0 never
        // reaches the query.
        if (DeviceType is > 0)
            arguments.Add($"deviceType={DeviceType}");
        if (DeviceVariant is > 0)
            arguments.Add($"deviceVariant={DeviceVariant}");
        if (DeviceGroup is > 0)
            arguments.Add($"deviceGroup={DeviceGroup}");

        // Formatted with six fractional digits and the invariant culture so the text does not
        // depend on the current locale; the value's Kind is not converted.
        if (OlderThan != null)
            arguments.Add("olderThan=" + OlderThan.Value.ToString("yyyy-MM-ddTHH:mm:ss.ffffff",
                               CultureInfo.InvariantCulture)
                           );

        if (!string.IsNullOrEmpty(FromBundle))
            arguments.Add("fromBundle=" + FromBundle);
        if (!string.IsNullOrEmpty(Branch))
            arguments.Add("branch=" + Branch);

        // Each state becomes its own repeated key, so states X and Y give "states=X&states=Y";
        // tags below work the same way.
        if (BundleStates != null && BundleStates.Length > 0)
        {
            foreach (var state in BundleStates)
                arguments.Add($"states={state}");
        }

        if (Tags != null && Tags.Length > 0)
        {
            foreach (var tag in Tags)
                arguments.Add("tags=" + tag);
        }

        if (!string.IsNullOrEmpty(Version))
            arguments.Add("version=" + Version);

        if (!string.IsNullOrEmpty(SwPkgVersion))
            arguments.Add("swPkgVersion=" + SwPkgVersion);

        if (ChangedSinceTimestamp is >0)
        {
            arguments.Add($"changedSinceTimestamp={ChangedSinceTimestamp}");
        }
        
        // Added unconditionally, so the result is never empty: with only DeviceType 3 set and
        // Count left at 50 the output is "?deviceType=3&count=50".
        arguments.Add($"count={Count}");

        var result = string.Empty;
        for (var i = 0; i < arguments.Count; i++)
        {
            if (i == 0)
                result += "?" + arguments[i];
            else
                result += "&" + arguments[i];
        }

        return result;
    }
}
