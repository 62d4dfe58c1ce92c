/*
 * Tests for the Ralretra parser and its models: building models from JSON or by hand, retargeting
 * and merging attributes, reading typed values from parameters, turning text commands into
 * elements, and encoding and decoding them with LinkManagerEncoder. The two helpers make
 * one-parameter attributes under family "Settings" and name "CuttingHeight", and the first tests
 * vary them. Tests that parse text commands first load the minimal link model and set it active,
 * then pass parser.LoadedModel to StringToRalretraElement.
 */
using JalveLor.Exceptions;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;
using JalveLor.RalretraSync;
using Xunit;

namespace Robotics.Tests;

public class ParserTests
{
    /// <summary>
    /// The value defaults to null, so target-side arguments carry only a name and a type, and the
    /// value comes from the source attribute.
    /// </summary>
    private static RalretraArgument Argument(string name, RalretraSimpleType type, object value = null) =>
        new() { Name = name, Type = new RalretraTypeElement { SimpleType = type }, Value = value };

    private static RalretraAttribute Attribute(RalretraArgument parameter)
    {
        var attribute = new RalretraAttribute { Family = "Settings", Name = "CuttingHeight" };
        // Parameters are keyed by the argument's own name, so the tests can read them back as
        // Parameters["height"].
        attribute.Parameters.Add(parameter.Name, parameter);
        return attribute;
    }

    [Fact]
    public void RetargetRefusesValuesThatDoNotFitTheTargetType()
    {
        var target = new RalretraModel("v2");
        target.Attributes.Add(Attribute(Argument("height", RalretraSimpleType.UInt8)));

        // The value 42 fits in a byte, so the UInt16 source comes back as UInt8 42 in the returned
        // attribute.
        var fits = RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.UInt16, (ushort)42)) }, target);
        Assert.Equal((byte)42, fits[0].Parameters["height"].ValueAsUInt8);
        // The target's own parameter still has no value, so retargeting does not write into the
        // target model.
        Assert.Null(target.Attributes.First().Parameters["height"].Value);

        // 300 is above 255, the largest UInt8 value, so it cannot be converted and the call
        // throws.
        Assert.Throws<JalveLorInvalidOperationException>(() =>
            RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.UInt16, (ushort)300)) }, target));
        // Text that is not a number throws too, not only a number that is out of range.
        Assert.Throws<JalveLorInvalidOperationException>(() =>
            RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.Ascii, "high")) }, target));
    }

    // Lookups key attributes by family and name, and so does a merge.
    [Fact]
    public void MergeAddsAnAttributeWhoseNameStandsInAnotherFamilyOnly()
    {
        var model = new RalretraModel("v1");
        model.Attributes.Add(Attribute(Argument("height", RalretraSimpleType.UInt8)));
        var other = new RalretraModel("v2");
        other.Attributes.Add(Attribute(Argument("height", RalretraSimpleType.UInt16)));
        other.Attributes.Add(Attribute(Argument("height", RalretraSimpleType.UInt8)));
        // Last() is the second UInt8 attribute. Moving it to "Blade" gives it the same name as the
        // model's attribute but a different family.
        other.Attributes.Last().Family = "Blade";

        model.Merge(other);

        // Settings stays UInt8, so the incoming UInt16 attribute with the same family and name
        // does not replace it. The Blade attribute is added after it.
        Assert.Equal(new[] { ("Settings", RalretraSimpleType.UInt8), ("Blade", RalretraSimpleType.UInt8) },
            model.Attributes.Select(a => (a.Family, a.Parameters["height"].Type.SimpleType)));
    }

    [Fact]
    public void DecodedResponseValuesReadInTheTypesCallersAsk()
    {
        var response = new RalretraElement { Family = "BackendRegistration", Command = "ChallengeResponse" };
        // A Bool stored as the byte 1 reads back as true.
        response.OutParameters.Add("registrationSuccessful", Argument("registrationSuccessful", RalretraSimpleType.Bool, (byte)1));
        response.OutParameters.Add("challenge", Argument("challenge", RalretraSimpleType.ByteArray, new byte[] { 0x0A, 0xFF }));
        // A UnixTime of 86400 seconds is one day after the epoch, so it reads as 1970-01-02 00:00
        // UTC.
        response.OutParameters.Add("created", Argument("created", RalretraSimpleType.UnixTime, 86400u));

        Assert.True(response.GetParameter<bool>("registrationSuccessful"));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, response.GetParameter<byte[]>("challenge"));
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), response.GetParameter<DateTime>("created"));
        // Asking for a byte array as ushort returns false; it does not throw.
        Assert.False(response.TryGetParameter<ushort>("challenge", out _));
        Assert.Equal(true, response["registrationSuccessful"]);
        // The parameters were added in a different order, but the text lists them by name. Byte
        // arrays are shown as hex pairs, and newlines are changed to "\n" so the test passes on
        // any platform.
        Assert.Equal("challenge: 0A FF\ncreated: 1970-01-02 00:00:00\nregistrationSuccessful: True", response.OutParametersWithValueToString().Replace(Environment.NewLine, "\n"));
    }

    // The node definition the demo mower ships for its main board, in the format LoadModelFromJson reads.
    [Fact]
    public void ShippedMainBoardDefinitionLoadsItsCommandsWithTypedParameters()
    {
        // The definition file is read from the RalretraDefinitions folder under the test output
        // directory.
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "RalretraDefinitions", "Main-App.json"));

        var model = new Parser().LoadModelFromJson("40.12_Main-App-P005_73.2", json);

        // Elements are keyed by "Family.Command".
        Assert.True(model.Elements.TryGetValue("System.GetModel", out var getModel));
        Assert.True(model.Elements.TryGetValue("System.SetSerialNumber", out var setSerialNumber));
        // The keys are compared in sequence, so the definition's parameter order must be kept.
        Assert.Equal(new[] { "deviceType", "deviceVariant" }, getModel.OutParameters.Keys);
        Assert.Equal(RalretraSimpleType.UInt8, getModel.OutParameters["deviceType"].Type.SimpleType);
        // Protocol entries are kept as strings.
        Assert.Equal("2", getModel.Protocol["msgType"]);
        Assert.Equal(RalretraSimpleType.UInt32, setSerialNumber.InParameters["serialNumber"].Type.SimpleType);
    }

    // A text command becomes an element, LinkManagerEncoder frames it on the link manager channel, and
    // decoding the frame gives back the command with its parameters.
    [Fact]
    public void TextCommandIsFramedAndDecodedBackWithItsParameters()
    {
        var parser = new Parser();
        parser.SetActiveModel(parser.LoadModelFromJson(SeltedorLinked.MinimalLinkModelVersion, MinimalLinkModel.MinimalModel));
        var encoder = new LinkManagerEncoder { Owner = new SeltedorLinked(parser) };
        var request = parser.StringToRalretraElement("LinkManager.Connect(linkId: 0x01020304, nodeType: 40, name:Main)", parser.LoadedModel, 0);

        var buffer = new byte[256];
        // Encode returns the number of bytes written, and slicing the buffer to that count gives
        // the frame.
        var frame = buffer[..encoder.Encode(request, 0, 0, buffer, 0, PayloadType.RoboticsProtocol1, out _)];
        // The message finder hands on what lies between STX and ETX.
        var decoded = encoder.Decode(frame[1..^1], 0, frame.Length - 2, out _, out _, out var linkId, out _, out _, out _, parser, out _, new List<RalretraElement>());

        Assert.Equal((0x02, 0x03), (frame[0], frame[^1]));
        var shifted = new byte[256];
        // Encoding at offset 3 into a fresh buffer gives the same bytes, so the frame's content
        // does not depend on where it starts.
        Assert.Equal(frame, shifted[3..(3 + encoder.Encode(request, 0, 0, shifted, 3, PayloadType.RoboticsProtocol1, out _))]);
        // The link id reported by Decode is 0. It is separate from the linkId parameter 0x01020304
        // carried in the payload.
        Assert.Equal(("LinkManager.Connect", 0u), (decoded.FamilyAndCommand, linkId));
        Assert.Equal(0x01020304u, decoded.InParameters["linkId"].ValueAsUInt32);
        Assert.Equal(40u, decoded.InParameters["nodeType"].ValueAsUInt32);
        Assert.Equal("Main", decoded.InParameters["name"].ValueAsString);
    }

    // The app builds its parser before the demo mower installs its definitions into the same cache folder.
    [Fact]
    public async Task AParserBuiltBeforeTheDemoMowerFindsTheDefinitionsTheMowerInstalls()
    {
        // Both caches use one new temporary folder, so this test does not see files left by other
        // runs.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var parser = new Parser(new RalretraModelFileCache(folder));
        using var mower = new DemoMower.DemoMower(null, new Parser(new RalretraModelFileCache(folder)));

        // The parser was built before the mower existed, so the model must be looked up in the
        // folder when it is requested.
        Assert.NotNull(await parser.LoadModelAsync("40.12_Main-App-P005_73.2", CancellationToken.None));
    }

    // A byte array with no length parameter takes the rest of the payload, up to the frame's checksum.
    [Fact]
    public void VariableLengthByteArrayDecodesToTheEndOfThePayload()
    {
        var parameters = new Dictionary<string, RalretraArgument> { ["signature"] = Argument("signature", RalretraSimpleType.ByteArray) };
        // The payload covers indices 2 to 6 and decoding starts at 3. Index 6 (0x5A) is the
        // checksum, so the array is indices 3 to 5: 0A 0B 0C.
        var frame = new MessageReceiveBuffer { Data = new byte[] { 0xFD, 0x06, 0x00, 0x0A, 0x0B, 0x0C, 0x5A }, PayloadOffset = 2, PayloadLength = 5 };

        LinkManagerEncoder.DecodeParameters(frame, 3, parameters);

        Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, parameters["signature"].ValueAsByteArray);
    }

    // Doubled parentheses in a text argument stand for single ones in its value.
    [Fact]
    public void DoubledParenthesesInATextArgumentBecomeSingleOnes()
    {
        var parser = new Parser();
        parser.SetActiveModel(parser.LoadModelFromJson(SeltedorLinked.MinimalLinkModelVersion, MinimalLinkModel.MinimalModel));

        // "((2))" gives "(2)", and the final ")" still ends the argument list.
        var request = parser.StringToRalretraElement("LinkManager.Connect(linkId: 1, nodeType: 40, name:Main((2)))", parser.LoadedModel, 0);

        Assert.Equal("Main(2)", request.InParameters["name"].ValueAsString);
    }

    // A variable-length string ends in a 0 byte; the parameter after it is read past that byte.
    [Fact]
    public void ParameterAfterAVariableLengthStringIsDecoded()
    {
        var parameters = new Dictionary<string, RalretraArgument>
        {
            ["versionString"] = Argument("versionString", RalretraSimpleType.Ascii),
            ["nodeId"] = Argument("nodeId", RalretraSimpleType.UInt8)
        };
        // The bytes 0x37 0x2E 0x31 spell "7.1" and end at the 0x00 at index 3. nodeId is the 0x05
        // at index 4, and PayloadLength 5 stops before 0x5A.
        var frame = new MessageReceiveBuffer { Data = new byte[] { 0x37, 0x2E, 0x31, 0x00, 0x05, 0x5A }, PayloadOffset = 0, PayloadLength = 5 };

        LinkManagerEncoder.DecodeParameters(frame, 0, parameters);

        Assert.Equal("7.1", parameters["versionString"].ValueAsString);
        Assert.Equal((byte)5, parameters["nodeId"].ValueAsUInt8);
    }

    // Before any model is set, typing a command gives a token without value suggestions.
    [Fact]
    public void IntelliSenseWithoutAModelEvaluatesACommand()
    {
        var token = new RalretraIntelliSense().Evaluate("System.Reset(");

        // Evaluate can return null, so the test asserts with "!" that a token is returned.
        Assert.Empty(token!.ArgumentValues);
    }
}
