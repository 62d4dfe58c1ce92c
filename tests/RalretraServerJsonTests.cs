/*
 * Reads the older attribute JSON into NativeAttributesJsonModel, where each top-level key is a
 * family. An entry whose members are parameter objects becomes an attribute. An entry keyed by
 * index strings becomes a list. A parameter that is not an object fails during deserialization.
 * ConvertToAttributes rejects names that the loaded definition lacks. The error model the server
 * builds survives a JSON round trip.
 */
using JalveLor.RalretraParser;
using JalveLor.RalretraServer;
using JalveLor.RalretraServer.Json;
using Newtonsoft.Json;
using Xunit;

namespace Robotics.Tests;

// The attribute JSON a RalretraServer client sends with SET/APPLY in the older format.
public class RalretraServerJsonTests
{
    [Fact]
    public void AttributesAndListsAreToldApartAndAnUnknownAttributeIsRefused()
    {
        var model = JsonConvert.DeserializeObject<NativeAttributesJsonModel>("""
            { "Timer": { "Enabled": { "value": { "ValueAsDynamic": true } },
                         "Tasks": { "0": { "Start": { "minutes": { "ValueAsDynamic": 480 } } } } } }
            """)!;

        var family = model.Families["Timer"];
        // Enabled holds its parameter directly and lands in Attributes. Tasks holds an entry keyed
        // "0" and lands in Lists.
        Assert.Equal(true, family.Attributes["Enabled"]["value"].ValueAsDynamic);
        // Newtonsoft reads a JSON integer as long, so 480 must be compared as 480L.
        Assert.Equal(480L, family.Lists["Tasks"]["0"]["Start"]["minutes"].ValueAsDynamic);
        var parser = new Parser();
        // A definition with no methods, so no attribute or list name can be found in it.
        var definition = parser.LoadModelFromJson("empty", """{ "methods": [] }""");
        var e = Assert.Throws<RalretraServerParseException>(() => RalretraServerHelper.ConvertToAttributes(definition, model));
        Assert.StartsWith("Could not find attribute/list with name=Timer.Enabled", e.Message);
    }

    [Fact]
    public void AParameterThatIsNotAnObjectIsRefusedByName()
    {
        var e = Assert.Throws<RalretraServerParseException>(() =>
            JsonConvert.DeserializeObject<NativeAttributesJsonModel>("""{ "Timer": { "Enabled": { "value": true } } }"""));

        Assert.Contains("value", e.Message);
    }

    // The error answer the server writes can be read back.
    [Fact]
    public void AnErrorAnswerIsReadBackWithItsMessageAndResult()
    {
        var json = JsonConvert.SerializeObject(NativeAttributesJsonModel.ConstructErrorModel("No answer from node"));

        var model = JsonConvert.DeserializeObject<NativeAttributesJsonModel>(json)!;

        Assert.Equal(("No answer from node", ResponseResult.Error), (model.Message, model.ResponseResult));
        // The error model carries no families, only its message and result.
        Assert.Empty(model.Families);
    }
}
