/*
 * Reads identification data for one mower circuit board: serial number, board type, production
 * time, and the main and boot software version and type. A subclass supplies one info command and
 * seven response key names. RenewComponentInfoCache makes a single GetAll call and parses every
 * key into the cached properties. Each getter asks GetPropertyValue for one of those properties by
 * name. RenewCache delegates to RenewComponentInfoCache, which returns the raw response so that
 * overrides can reread keys, and GetUId and IsBootValid are built on the getters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3.Components;

public abstract class ComponentBoardBase(
    SendHelper sendHelper,
    bool cacheEnabled,
    TimeSpan expiresAfter,
    string componentBoardInfoMessage,
    string serialNumberValue,
    string boardIdValue,
    string productionDateValue,
    string softwareVersionValue,
    string softwareTypeValue,
    string bootSoftwareVersionValue,
    string bootSoftwareTypeValue)
    : ComponentBase(sendHelper, cacheEnabled, expiresAfter), IComponentInfo
{
    #region Constants

    /// <summary>
    /// Exclusive upper bound for the minor part of the parsed software version in IsBootValid.
    /// </summary>
    private const int SoftwareBootVersion = 100;

    #endregion

    #region Messages

    /// <summary>
    /// Single command whose response carries all seven keys below, so one round trip refreshes
    /// every cached property.
    /// </summary>
    protected readonly string ComponentBoardInfoMessage = componentBoardInfoMessage;

    #endregion

    #region ValueResponses

    protected readonly string SerialNumberValue = serialNumberValue;
    protected readonly string BoardIdValue = boardIdValue;
    protected readonly string ProductionDateValue = productionDateValue;
    protected readonly string SoftwareVersionValue = softwareVersionValue;
    protected readonly string SoftwareTypeValue = softwareTypeValue;
    protected readonly string BootSoftwareVersionValue = bootSoftwareVersionValue;
    protected readonly string BootSoftwareTypeValue = bootSoftwareTypeValue;

    #endregion

    #region Cached values

    /// <summary>
    /// These properties are set by RenewComponentInfoCache; a key absent from the response sets the
    /// property to null instead of keeping the previous value.
    /// </summary>
    [CacheInclude]
    protected ulong? SerialNumber { get; set; }

    [CacheInclude]
    protected Version BoardId { get; set; }

    [CacheInclude]
    protected DateTime? ProductionDate { get; set; }

    [CacheInclude]
    protected string SoftwareVersion { get; set; }

    [CacheInclude]
    protected string BootSoftwareVersion { get; set; }

    [CacheInclude]
    protected Version SoftwareType { get; set; }

    [CacheInclude]
    protected Version BootSoftwareType { get; set; }

    #endregion

    #region IComponentInfo methods
    public async Task<Version> GetBoardId(bool cached = true) =>
        (Version)await GetPropertyValue(nameof(BoardId), ComponentBoardInfoMessage, BoardIdValue, null, cached, true);

    /// <summary>
    /// Unlike the other getters, this one leaves GetPropertyValue's remaining parameters at their
    /// defaults.
    /// </summary>
    public async Task<ulong?> GetSerialNumber(bool cached = true) =>
        (ulong?)await GetPropertyValue(nameof(SerialNumber), ComponentBoardInfoMessage, SerialNumberValue, cached: cached);

    public async Task<DateTime?> GetProductionDate(bool cached = true)
    {
        var prodDate = (DateTime?)await GetPropertyValue(nameof(ProductionDate), ComponentBoardInfoMessage, ProductionDateValue, null, cached, true);
        // A value that already has Utc kind, as RenewComponentInfoCache stores it, comes back
        // unchanged.
        return prodDate?.ToUniversalTime();
    }

    public async Task<string> GetSoftwareVersion(bool cached = true) =>
        (string)await GetPropertyValue(nameof(SoftwareVersion), ComponentBoardInfoMessage, SoftwareVersionValue, null, cached, true);

    public async Task<Version> GetSoftwareType(bool cached = true) =>
        (Version)await GetPropertyValue(nameof(SoftwareType), ComponentBoardInfoMessage, SoftwareTypeValue, null, cached, true);

    public async Task<string> GetBootSoftwareVersion(bool cached = true) =>
        (string)await GetPropertyValue(nameof(BootSoftwareVersion), ComponentBoardInfoMessage, BootSoftwareVersionValue, null, cached, true);

    /// <summary>
    /// Returns the cached Version as text, for example Version 3.1 becomes "3.1"; null stays null.
    /// </summary>
    public async Task<string> GetBootSoftwareType(bool cached = true) =>
        ((Version)await GetPropertyValue(nameof(BootSoftwareType), ComponentBoardInfoMessage, BootSoftwareTypeValue, null, cached, true))?.ToString();

    public async Task<bool?> IsBootValid(bool cached = true)
    {
        // Reads the value from GetSoftwareVersion, not from the BootSoftwareVersion property.
        var bootVersion = await GetSoftwareVersion(cached);
        // Text that is not a valid version, including null, yields false rather than null.
        if (!Version.TryParse(bootVersion, out var version))
            return false;

        // For example, "1.50.2" has minor 50, which is below 100, so the result is true; "1.120"
        // gives false.
        return version.Minor < SoftwareBootVersion;
    }
    #endregion

    #region Cache Helpers

    public override async Task RenewCache()
    {
        await RenewComponentInfoCache();
    }

    public virtual async Task<IDictionary<string, ResponseValue>> RenewComponentInfoCache()
    {
        var response = await SendHelper.GetAll(ComponentBoardInfoMessage);

        if (response.TryGetValue(SerialNumberValue, out var serialNumberValue))
        {
            // The serial uses the raw Value rather than DescriptiveValue, and Convert.ToUInt64
            // throws on non-numeric or negative text instead of yielding null.
            SerialNumber = string.IsNullOrEmpty(serialNumberValue.Value)
            ? null
            : Convert.ToUInt64(serialNumberValue.Value);
        }
        else
            SerialNumber = null;

        if (response.TryGetValue(BoardIdValue, out var boardIdValue))
        {
            // The Version constructor needs at least major.minor, so "20.4" parses but "20" or
            // other malformed text throws.
            BoardId = string.IsNullOrEmpty(boardIdValue.DescriptiveValue)
                ? null
                : new(boardIdValue.DescriptiveValue);
        }
        else
            BoardId = null;

        // Stored as text without parsing, so any string is accepted here.
        SoftwareVersion = response.TryGetValue(SoftwareVersionValue, out var softwareVersionValue) ? softwareVersionValue.DescriptiveValue : null;

        if (response.TryGetValue(SoftwareTypeValue, out var softwareTypeValue))
        {
            SoftwareType = string.IsNullOrEmpty(softwareTypeValue.DescriptiveValue)
                ? null
                : new(softwareTypeValue.DescriptiveValue);
        }
        else
            SoftwareType = null;

        BootSoftwareVersion = response.TryGetValue(BootSoftwareVersionValue, out var bootSoftwareVersionValue) ? bootSoftwareVersionValue.DescriptiveValue : null;

        if (response.TryGetValue(BootSoftwareTypeValue, out var bootSoftwareTypeValue))
        {
            BootSoftwareType = string.IsNullOrEmpty(bootSoftwareTypeValue.DescriptiveValue)
                ? null
                : new(bootSoftwareTypeValue.DescriptiveValue);
        }
        else
            BootSoftwareType = null;

        if (response.TryGetValue(ProductionDateValue, out var timeValue))
        {
            // Unlike the Version fields, bad date text is absorbed by TryParse and becomes null; a
            // parsed local time is converted to UTC.
            ProductionDate = DateTime.TryParse(timeValue.DescriptiveValue, out var value)
                ? value.ToUniversalTime()
                : (DateTime?)null;
        }
        else
            ProductionDate = null;

        // Returned so that overrides such as DisplayComponent can post-process keys after the base
        // has set every property.
        return response;
    }

    public async Task<string> GetUId()
    {
        // Both getters use cached values by default.
        var date = await GetProductionDate();
        var serial = await GetSerialNumber();

        if (date == null || serial == null)
            return null;

        // Appends the date in the "u" format, yyyy-MM-dd HH:mm:ssZ, directly after the serial
        // digits with no separator; if either part is missing, the result is null.
        return serial + date.Value.ToString("u");
    }

    #endregion
}
