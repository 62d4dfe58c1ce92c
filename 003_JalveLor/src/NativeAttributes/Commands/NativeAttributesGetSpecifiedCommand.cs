/*
 * Builds a GetSpecified request. Filters or ready-made get commands are packed into one payload,
 * their tags are OR-ed into a single bitfield, and a CRC32 is computed over the payload. The
 * command text depends on the model: if no element is NativeAttributes.GetSpecifiedExt, the older
 * GetSpecified form without includeRaw is produced. Follow-up data is fetched with GetNext under
 * the same transaction id.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Commands;

/// <summary>
/// A NativeAttribute command that gets the state of multiple families in one command. 
/// Tags can also be specified but they are all "OR:ed" together and the unit responds with all families
/// for the tag in one command. 
/// </summary>
internal class NativeAttributesGetSpecifiedCommand : INativeAttributesCommand
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set when the model has no GetSpecifiedExt element; GetCommandAsString uses it to pick the
    /// command form.
    /// </summary>
    private readonly bool _useFallbackCommand;

    /// <param name="filters">filters can be either family names (e.g. State.Light) or tag names (e.g. VideoRefresh)</param>
    public NativeAttributesGetSpecifiedCommand(RalretraModel model, IEnumerable<string> filters, uint transactionId) : this(model)
    {
        if (model.Elements.All(el => el.FamilyAndCommand != "NativeAttributes.GetSpecifiedExt"))
        {
            _useFallbackCommand = true;
        }

        TransactionId = transactionId;

        var list = new List<NativeAttributesGetCommand>();

        foreach (var filter in filters)
        {
            var tag = RalretraItemFinder.GetTag(model, "NativeAttributes", "GetSpecified", filter.Trim());

            var cmd = new NativeAttributesGetCommand(model, filter.Trim(), transactionId, tag != null ? tag : null);
            if (!cmd.IsValidCmd)
            {
                _logger.Debug("NativeAttributesGetSpecifiedCommand() invalid filter: " + filter);
                // One invalid filter stops construction before SetData, so IsValidCmd stays false,
                // Data stays empty and Tags stays -1.
                return;
            }

            list.Add(cmd);
        }

        SetData(list);
    }

    public NativeAttributesGetSpecifiedCommand(RalretraModel model, IEnumerable<NativeAttributesGetCommand> getCommands, uint transactionId): this(model)
    {
        TransactionId = transactionId;
        SetData(getCommands);
    }

    /// <summary>
    /// Starts as an empty array, so Length and the hex text work before SetData runs.
    /// </summary>
    public byte[] Data { get; set; } = new byte[0];

    /// <summary>
    /// -1 means no item carried a tag; otherwise this holds the OR of all item tags.
    /// </summary>
    public int Tags { get; set; } = -1;

    private NativeAttributesGetSpecifiedCommand(RalretraModel model)
    {
        if (model.Elements.All(el => el.FamilyAndCommand != "NativeAttributes.GetSpecifiedExt"))
        {
            _useFallbackCommand = true;
        }
    }

    public uint TransactionId { get; set; }

    public uint Crc32 { get; set; }

    public uint Length
    {
        get
        {
            // Data has a public setter and could be set to null, which this check reports as
            // length 0.
            if (Data != null)
            {
                return (uint)this.Data.Length;
            }

            return 0;
        }
    }

    public bool IsValidCmd { get; set; }

    /// <summary>
    /// Shall family notifications include raw data of the families?
    /// </summary>
    public bool IncludeRaw { get; set; }

    public string GetCommandAsString()
    {
        if (!_useFallbackCommand)
        {
            return $"NativeAttributes.GetSpecifiedExt(transactionId:{TransactionId}, crc32:{Crc32}, tags:{Tags}, includeRaw: {(IncludeRaw ? 1 : 0)}, length:{Length}, data:{BytesToString(Data)})";
        }

        return $"NativeAttributes.GetSpecified(transactionId:{TransactionId}, crc32:{Crc32}, tags:{Tags}, length:{Length}, data:{BytesToString(Data)})";
    }

    public string GetNextCommandAsString()
    {
        return $"NativeAttributes.GetNext(transactionId: {TransactionId})";
    }

    public override string ToString()
    {
        return GetCommandAsString();
    }

    private static string BytesToString(byte[] bytes)
    {
        return bytes != null ? BitConverter.ToString(bytes).Replace("-", "") : "";
    }

    private static int GetTags(IEnumerable<NativeAttributesGetCommand> items)
    {
        var arrayItems = items.ToArray();

        // For example, item tags -1, 2 and 8 give 0|2|8 = 10, while items that are all -1 give -1.
        return HasTags(arrayItems) ? GetTagsBitfield(arrayItems) : -1;
    }

    private static bool HasTags(IEnumerable<NativeAttributesGetCommand> items)
    {
        return items.Any(x => x.Tags > -1);
    }

    private static int GetTagsBitfield(IEnumerable<NativeAttributesGetCommand> items)
    {
        uint tagBitfield = 0;

        foreach (var cmd in items)
        {
            if (cmd.Tags > -1)
            {
                // Negative tags are skipped so that -1, whose bits are all set, does not fill the
                // whole bitfield.
                tagBitfield |= ((uint)cmd.Tags);
            }
        }

        return (int)tagBitfield;
    }

    private void SetData(IEnumerable<NativeAttributesGetCommand> items)
    {
        // The items are materialised once, so GetTags and the converter do not each enumerate the
        // source.
        var cmds = items.ToArray();

        Tags = GetTags(cmds);

        Data = NativeAttributeConverter.GetSetSpecifiedData(cmds);
        Crc32 = Helpers.Crc32.CalculateCrc32(Data, 0);

        // Within this class IsValidCmd becomes true only here, after a payload has been built.
        IsValidCmd = true;
    }
}
