/*
 * Exposes headlight settings read from one settings message and drives the headlights through a
 * hardware test command. The three settings sit in cache-marked properties that RenewCache fills
 * from a single GetAll reply, and the getters read them by property name through GetPropertyValue.
 * SetOn, SetOff and ExitTestMode each send the same test command with a different state code.
 * Theme support is reported as absent, and its methods throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class Headlights : ComponentBase, IHeadlights
{
    private const string HeadlightsSettingsMessage = "Headlights.GetAllSettings()";
    /// <summary>
    /// The {0} placeholder receives one of the state codes below: "0" off, "1" on, "2" to leave
    /// test mode.
    /// </summary>
    private const string HeadlightSettingsCommand = "HardwareControl.HeadlightTest(headlight: {0})";
    private const string AvailableValue = "available";
    private const string ErrorIndicationEnabledValue = "errorIndicationEnabled";
    private const string SchemeValue = "scheme";

    private const string OffState = "0";
    private const string OnState = "1";
    private const string ExitTestModeState = "2";

    public Headlights(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
    }

    /// <summary>
    /// Returns false to match GetTheme and SetTheme, which throw.
    /// </summary>
    public bool HasTheme => false;

    [CacheInclude] protected bool? Available { get; set; }

    [CacheInclude] protected bool? ErrorIndicationEnabled { get; set; }

    [CacheInclude] protected byte? Scheme { get; set; }

    public async Task<bool?> GetAvailable(bool cached = true)
    {
        return (bool?)await GetPropertyValue(nameof(Available), HeadlightsSettingsMessage, AvailableValue, cached: cached);
    }

    public Task<HeadlightTheme> GetTheme()
    {
        throw new NotSupportedException();
    }

    public Task SetTheme(HeadlightTheme theme = HeadlightTheme.HeadlightsSolidOrange)
    {
        throw new NotSupportedException();
    }

    public async Task<bool?> GetErrorIndicationEnabled(bool cached = true)
    {
        return (bool?)await GetPropertyValue(nameof(ErrorIndicationEnabled), HeadlightsSettingsMessage, ErrorIndicationEnabledValue, cached: cached);
    }

    public async Task<byte?> GetScheme(bool cached = true)
    {
        return (byte?)await GetPropertyValue(nameof(Scheme), HeadlightsSettingsMessage, SchemeValue, cached: cached);
    }

    public async Task SetOn(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        // Formats state "1" into the test command; the result of ExecFunction is not inspected.
        await SendHelper.ExecFunction(string.Format(HeadlightSettingsCommand, OnState));
    }

    public async Task SetOff(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        await SendHelper.ExecFunction(string.Format(HeadlightSettingsCommand, OffState));
    }

    public async Task ExitTestMode()
    {
        await SendHelper.ExecFunction(string.Format(HeadlightSettingsCommand, ExitTestModeState));
    }

    public override async Task RenewCache()
    {
        await RenewHeadlightsSettingsCache();
    }

    private async Task RenewHeadlightsSettingsCache()
    {
        var parameters = await SendHelper.GetAll(HeadlightsSettingsMessage);
        if (parameters.TryGetValue(AvailableValue, out var availableResult))
        {
            // Only the exact text "1" counts as true; "0", "true" or anything else stores false.
            Available = availableResult.Value == "1";
        }
        else
        {
            Available = null;
        }
        if (parameters.TryGetValue(ErrorIndicationEnabledValue, out var errorIndicationEnabledResult))
        {
            ErrorIndicationEnabled = errorIndicationEnabledResult.Value == "1";
        }
        else
        {
            ErrorIndicationEnabled = null;
        }
        if (parameters.TryGetValue(SchemeValue, out var schemeResult))
        {
            // Throws when the value is not a number from 0 to 255, leaving the earlier settings
            // already updated.
            Scheme = Convert.ToByte(schemeResult.Value);
        }
        else
        {
            Scheme = null;
        }
    }
}
