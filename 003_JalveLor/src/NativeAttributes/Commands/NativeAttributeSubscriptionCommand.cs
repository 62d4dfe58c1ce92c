/*
 * Builds a subscribe command for native attributes from a Ralretra model. Each family filter
 * becomes a get command, and all get commands are packed into one byte payload with a CRC32 over
 * it. Tag names are resolved to a short bitmask. The newer constructor tries each filter as a
 * family first and then as a tag, OR-ing all tags together and stopping as invalid at the first
 * filter that is neither. The obsolete constructor takes families and a single tag separately. The
 * result is rendered as one SubscribeSpecifiedPrepare text command.
 */
using NLog;
using System;
using System.Collections.Generic;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Commands;

public class NativeAttributeSubscriptionCommand : INativeAttributesCommand
{
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();


    /// <summary>
    /// Creates an instance from a set of families and an optional tag.
    /// </summary>
    [Obsolete("This constructor separates families and tags, this is deprecated. Use other constructor instead")]
    public NativeAttributeSubscriptionCommand(RalretraModel model, IEnumerable<string> families, string? tag = null)
    {
        var commands = new List<NativeAttributesGetCommand>();

        foreach (var family in families)
        {
            var cmd = new NativeAttributesGetCommand(model, family.Trim(), 0, null);
            // An invalid family is only logged; its command is still added to the payload below.
            if (!cmd.IsValidCmd)
            {
                _logger.Warn("NativeAttributesGetSpecifiedCommand() invalid filter: " + family);
            }

            commands.Add(cmd);
        }

        Data = NativeAttributeConverter.GetSetSpecifiedData(commands);
        IsValidCmd = true;

        Crc32 = Helpers.Crc32.CalculateCrc32(Data, 0);

        if (!string.IsNullOrEmpty(tag))
        {
            var tagObj = RalretraItemFinder.GetTag(model, "NativeAttributes", "Get", tag);
            // An unknown tag name leaves Tag at -1.
            if(tagObj != null)
                Tag = tagObj.Value;
        }
    }

    public NativeAttributeSubscriptionCommand(RalretraModel model, IEnumerable<string> filters)
    {
        var commands = new List<NativeAttributesGetCommand>();

        foreach (var filter in filters)
        {
            var cmd = new NativeAttributesGetCommand(model, filter.Trim(), 0, null);
            if (cmd.IsValidCmd)
            {
                commands.Add(cmd);
            }
            else
            {
                var tagObj = RalretraItemFinder.GetTag(model, "NativeAttributes", "Get", filter);
                if (tagObj != null)
                {
                    // Tag starts at -1, meaning no tag, and is reset to 0 before the first OR so
                    // the bits of -1 are not kept. For example, tags 1 and 4 give 0|1|4 = 5.
                    if (Tag == -1)
                    {
                        Tag = 0;
                    }

                    Tag = (short)(Tag | tagObj.Value);
                }
                else
                {
                    _logger.Warn("Filter \"" + filter + "\" could not be identified as a Ralretra-family or Ralretra-tag, in Ralretra-model: " + model.Version);
                    // Returning here leaves Data and Crc32 unset and keeps any tag bits gathered
                    // so far.
                    IsValidCmd = false;
                    return;
                }
            }
        }

        Data = NativeAttributeConverter.GetSetSpecifiedData(commands);
        IsValidCmd = true;

        Crc32 = Helpers.Crc32.CalculateCrc32(Data, 0);
    }

    /// <summary>
    /// -1 means no tag was resolved, and it is printed as -1 in the command text.
    /// </summary>
    public short Tag { get; } = -1;

    public byte[] Data { get; }

    public bool IsValidCmd { get; }

    public uint Crc32 { get; }

    public string GetCommandAsString()
    {
        // Data is printed as uppercase hex with no separators, so bytes 0x0A and 0xFF give 0AFF.
        // Both totalLength and length are the full payload size because endOfData is fixed at 1.
        return $"NativeAttributes.SubscribeSpecifiedPrepare(crc32:{Crc32}, totalLength:{Data.Length}, tags:{Tag}, includeRaw:1, endOfData:1, length:{Data.Length}, data:{BitConverter.ToString(Data).Replace("-", "")})";
    }

    public string GetNextCommandAsString()
    {
        throw new NotSupportedException("NativeAttributeSubscriptionCommand has no next command");
    }
}
