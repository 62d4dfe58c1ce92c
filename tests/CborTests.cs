using JalveLor.AlleZo;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Helpers;
using Xunit;

namespace Robotics.Tests;

public class CborTests
{
    // A chunked native-attribute set: chunks of at most maxCmdLen bytes, the whole payload's CRC32 in
    // each, end of data only on the last; a corrupted chunk no longer matches that CRC32.
    [Fact]
    public void SetCommandsCarryChunksAndTheCrcOfTheWholePayload()
    {
        var data = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();

        var commands = NativeAttributesSetCommandFactory.CreateSetCommands(data, 230, 7, true, NativeAttributesSetMethod.SetApply)
            .Cast<NativeAttributesSetCommand>().ToList();

        Assert.Equal(new uint[] { 230, 230, 40 }, commands.Select(c => c.Length));
        Assert.Equal(new[] { false, false, true }, commands.Select(c => c.EndOfData));
        Assert.All(commands, c => Assert.Equal(Crc32.CalculateCrc32(data), c.Crc32));
        Assert.StartsWith("NativeAttributes.SetApply(transactionId:7", commands[0].GetCommandAsString());
        Assert.StartsWith("NativeAttributes.SetNext(transactionId:7", commands[1].GetNextCommandAsString());

        var received = commands.SelectMany(c => c.Data).ToArray();
        Assert.Equal(commands[0].Crc32, Crc32.CalculateCrc32(received));
        received[300] ^= 0x01;
        Assert.NotEqual(commands[0].Crc32, Crc32.CalculateCrc32(received));
    }
}
