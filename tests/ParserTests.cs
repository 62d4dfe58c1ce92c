using JalveLor.Exceptions;
using JalveLor.RalretraParser;
using Xunit;

namespace Robotics.Tests;

public class ParserTests
{
    private static RalretraArgument Argument(string name, RalretraSimpleType type, object value = null) =>
        new() { Name = name, Type = new RalretraTypeElement { SimpleType = type }, Value = value };

    private static RalretraAttribute Attribute(RalretraArgument parameter)
    {
        var attribute = new RalretraAttribute { Family = "Settings", Name = "CuttingHeight" };
        attribute.Parameters.Add(parameter.Name, parameter);
        return attribute;
    }

    [Fact]
    public void RetargetRefusesValuesThatDoNotFitTheTargetType()
    {
        var target = new RalretraModel("v2");
        target.Attributes.Add(Attribute(Argument("height", RalretraSimpleType.UInt8)));

        var fits = RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.UInt16, (ushort)42)) }, target);
        Assert.Equal((byte)42, fits[0].Parameters["height"].ValueAsUInt8);
        Assert.Null(target.Attributes.First().Parameters["height"].Value);

        Assert.Throws<JalveLorInvalidOperationException>(() =>
            RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.UInt16, (ushort)300)) }, target));
        Assert.Throws<JalveLorInvalidOperationException>(() =>
            RalretraModel.RetargetAttributes(new[] { Attribute(Argument("height", RalretraSimpleType.Ascii, "high")) }, target));
    }

    [Fact]
    public void DecodedResponseValuesReadInTheTypesCallersAsk()
    {
        var response = new RalretraElement { Family = "BackendRegistration", Command = "ChallengeResponse" };
        response.OutParameters.Add("registrationSuccessful", Argument("registrationSuccessful", RalretraSimpleType.Bool, (byte)1));
        response.OutParameters.Add("challenge", Argument("challenge", RalretraSimpleType.ByteArray, new byte[] { 0x0A, 0xFF }));
        response.OutParameters.Add("created", Argument("created", RalretraSimpleType.UnixTime, 86400u));

        Assert.True(response.GetParameter<bool>("registrationSuccessful"));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, response.GetParameter<byte[]>("challenge"));
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), response.GetParameter<DateTime>("created"));
        Assert.False(response.TryGetParameter<ushort>("challenge", out _));
        Assert.Equal(true, response["registrationSuccessful"]);
        Assert.Equal("challenge: 0A FF\ncreated: 1970-01-02 00:00:00\nregistrationSuccessful: True", response.OutParametersWithValueToString().Replace(Environment.NewLine, "\n"));
    }
}
