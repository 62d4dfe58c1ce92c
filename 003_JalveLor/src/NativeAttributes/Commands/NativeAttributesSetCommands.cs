/*
 * Splits a byte payload into size-limited chunks and wraps each chunk as a text set command. The
 * factory computes one CRC32 over the whole payload, or uses 0 when checking is off, and gives
 * every chunk the same transaction id, CRC and total length. Only the last chunk is marked as end
 * of data. GetCommandAsString names the command Set, SetApply, SetAdd or SetRaw with family and
 * attribute ids, and GetNextCommandAsString renders a SetNext carrying only the transaction id,
 * end flag and chunk data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JalveLor.NativeAttributes.Helpers;

namespace JalveLor.NativeAttributes.Commands;

public class NativeAttributesSetCommand : INativeAttributesSetCommand
{
    public uint TransactionId { get; set; }

    public uint Crc32 { get; set; }

    public uint TotalLength { get; set; }

    public bool EndOfData { get; set; }

    public uint Length { get; set; }

    public byte[] Data { get; set; }

    /// <summary>
    /// A command counts as valid once it has a chunk assigned, even an empty one.
    /// </summary>
    public bool IsValidCmd => Data != null;

    public virtual string GetCommandAsString()
    {
        return $"NativeAttributes.Set(transactionId:{TransactionId}, crc32:{Crc32}, totalLength:{TotalLength}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }

    public string GetNextCommandAsString()
    {
        return $"NativeAttributes.SetNext(transactionId:{TransactionId}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }

    protected static string BytesToString(byte[] bytes)
    {
        return bytes != null ? BitConverter.ToString(bytes).Replace("-", "") : "";
    }

    /// <summary>
    /// The end-of-data flag is written into the command text as 1 or 0.
    /// </summary>
    protected static int ToEndOfDataByte(bool eod) => eod ? 1 : 0;
}

public class NativeAttributesSetAddCommand : NativeAttributesSetCommand
{
    public override string GetCommandAsString()
    {
        return $"NativeAttributes.SetAdd(transactionId:{TransactionId}, crc32:{Crc32}, totalLength:{TotalLength}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }
}
public class NativeAttributesSetApplyCommand : NativeAttributesSetCommand
{
    public override string GetCommandAsString()
    {
        return $"NativeAttributes.SetApply(transactionId:{TransactionId}, crc32:{Crc32}, totalLength:{TotalLength}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }
}


public class NativeAttributesSetCommandFactory
{
    public static List<INativeAttributesSetCommand> CreateSetCommands(byte[] data, int maxCmdLength, uint transactionId, bool isCrc32CheckEnabled, AlleZo.NativeAttributesSetMethod setMethod)
    {
        // The CRC covers the whole payload, not the chunk, so every chunk carries the same value.
        var crc32 = isCrc32CheckEnabled ? Helpers.Crc32.CalculateCrc32(data, 0) : 0;

        var items = data.SplitBytes(maxCmdLength);

        return items.Select((t, i) =>
        {
            NativeAttributesSetCommand cmd;
            
            switch (setMethod)
            {
                case AlleZo.NativeAttributesSetMethod.Set:
                    cmd = new NativeAttributesSetCommand();
                    break;
                case AlleZo.NativeAttributesSetMethod.SetApply:
                    cmd = new NativeAttributesSetApplyCommand();
                    break;
                case AlleZo.NativeAttributesSetMethod.SetAdd:
                    cmd = new NativeAttributesSetAddCommand();
                    break;
                // An unrecognised set method falls back to a plain Set command.
                default:
                    cmd = new NativeAttributesSetCommand();
                    break;
            }

            cmd.TransactionId = transactionId;

            cmd.Crc32 = crc32;
            cmd.Data = t;
            // TotalLength is the whole payload size, while Length is the size of this chunk only.
            cmd.TotalLength = (uint)data.Length;
            cmd.Length = (uint)t.Length;
            // With a 10-byte payload split into chunks of 4, 4 and 2 bytes, the Lengths are 4, 4
            // and 2, TotalLength is 10 for each chunk, and only index 2 gets EndOfData.
            cmd.EndOfData = i == items.Count - 1;

            return (INativeAttributesSetCommand)cmd;
        }).ToList();
    }

    public static List<INativeAttributesSetCommand> CreateSetRawCommands(short familyId, short attributeId, byte[] data, int maxCmdLength, uint transactionId, bool isCrc32CheckEnabled)
    {
        var crc32 = isCrc32CheckEnabled ? Helpers.Crc32.CalculateCrc32(data, 0) : 0;

        var items = data.SplitBytes(maxCmdLength);

        // These are built the same way as CreateSetCommands, with the family and attribute ids
        // added to every chunk.
        return items.Select((itemBytes, index) => new NativeAttributesSetRawCommand()
        {
            FamilyId = familyId,
            AttributeId = attributeId,
            TransactionId = transactionId,
            Crc32 = crc32,
            Data = itemBytes,
            TotalLength = (uint)data.Length,
            Length = (uint)itemBytes.Length,
            EndOfData = index == items.Count - 1
        })
            .Select(x => (INativeAttributesSetCommand)x)
            .ToList();
    }
}

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class NativeAttributesSetRawCommand : INativeAttributesSetCommand
{
    /// <summary>
    /// -1 is printed as is when no family or attribute id is given.
    /// </summary>
    public short FamilyId { get; set; } = -1;
    public short AttributeId { get; set; } = -1;

    public uint TransactionId { get; set; }

    public uint Crc32 { get; set; }

    public uint TotalLength { get; set; }

    public bool EndOfData { get; set; }

    public uint Length { get; set; }

    public byte[] Data { get; set; }

    public bool IsValidCmd => Data != null;

    public string GetCommandAsString()
    {
        return $"NativeAttributes.SetRaw(familyId: {FamilyId}, attributeId: {AttributeId},transactionId:{TransactionId}, crc32:{Crc32}, totalLength:{TotalLength}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }

    public string GetNextCommandAsString()
    {
        // Continuation chunks use the same SetNext text as ordinary set commands, without family
        // or attribute ids.
        return $"NativeAttributes.SetNext(transactionId:{TransactionId}, endOfData:{ToEndOfDataByte(EndOfData)}, length:{Length}, data:{BytesToString(Data)})";
    }

    protected static string BytesToString(byte[] bytes)
    {
        return bytes != null ? BitConverter.ToString(bytes).Replace("-", "") : "";
    }

    static int ToEndOfDataByte(bool eod) => eod ? 1 : 0;
}
