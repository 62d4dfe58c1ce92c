/*
 * Adds cutting-deck queries to the board base, all addressed to the same node: type, serial
 * number, a separate identifier and production time. The mower returns the type as a dotted
 * string. GetDeviceType and GetDeviceVariant each fetch that string again and parse one part of it
 * into a byte.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class CuttingDeckComponent : ComponentBoardBase
{
    private const string CuttingDeckTypeMessage = "CuttingDeckInfo.GetType()";
    private const string CuttingDeckSerialNumberMessage = "CuttingDeckInfo.GetSerialNumber()";
    private const string CuttingDeckLandelioIdMessage = "CuttingDeckInfo.GetLandelioId()";
    private const string CuttingDeckProductionTimeMessage = "CuttingDeckInfo.GetProductionTime()";
    private const string CuttingDeckTypeValue = "type";
    private const string CuttingDeckSerialNumberValue = "serialNumber";
    private const string CuttingDeckLandelioIdValue = "landelioId";
    private const string CuttingDeckProductionTimeValue = "time";

    public CuttingDeckComponent(MowerNode mowerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        mowerNode,
        sendHelper
    )
    {
    }

    /// <summary>
    /// Gets the current cutting deck type from the mower. The cutting deck type must 
    /// be split on '.' delimiter. The first part is the device, the second part the device variation
    /// </summary>
    private async Task<string?> GetCuttingDeckType(bool cached = true) => await SendHelper.GetString(CuttingDeckTypeMessage, CuttingDeckTypeValue, MowerNode);

    public async Task<byte?> GetDeviceType(bool cached = true)
    {
        var type = await GetCuttingDeckType(cached);
        // An empty or whitespace-only string is treated like no answer and gives null.
        if (string.IsNullOrWhiteSpace(type))
            return null;

        // For a type of 3.7 the device type is 3. Convert.ToByte throws if the part is not a
        // number from 0 to 255.
        var parsed = type.Split('.');
        return Convert.ToByte(parsed[0]);
    }

    public async Task<byte?> GetDeviceVariant(bool cached = true)
    {
        var type = await GetCuttingDeckType(cached);
        if (string.IsNullOrWhiteSpace(type))
            return null;

        var parsed = type.Split('.');
        // A type with no dot has no variant and gives null, while GetDeviceType still returns its
        // only part.
        if (parsed.Length < 2)
            return null;

        return Convert.ToByte(parsed[1]);
    }

    /// <summary>
    /// Unlike the board serial in the base class, the deck serial is returned as the raw string
    /// without parsing.
    /// </summary>
    public async Task<string?> GetCuttingDeckSerialNumber(bool cached = true)
        => await SendHelper.Get<string?>(CuttingDeckSerialNumberMessage, CuttingDeckSerialNumberValue, MowerNode);

    public async Task<string?> GetLandelioId(bool cached = true)
        => await SendHelper.Get<string?>(CuttingDeckLandelioIdMessage, CuttingDeckLandelioIdValue, MowerNode);

    public async Task<DateTime?> GetCuttingDeckProductionTime(bool cached = true)
        => await SendHelper.Get<DateTime?>(CuttingDeckProductionTimeMessage, CuttingDeckProductionTimeValue, MowerNode);
}
