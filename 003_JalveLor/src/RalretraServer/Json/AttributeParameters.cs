/*
 * Maps parameter names to RalretraServerArgumentModel values. It is built either from a JSON
 * object of per-parameter objects or from a parser's RalretraArgument dictionary. It is the
 * innermost layer that ToJObject and Clone reach from the attribute, list and family models.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraServer.Json;

using Parameters = Dictionary<string, RalretraServerArgumentModel>;

public class AttributeParameters : Parameters
{
    public AttributeParameters() : base()
    {}

    /// <summary>
    /// Input side: each parameter value is expected to be a JSON object, which is handed whole to
    /// RalretraServerArgumentModel.
    /// </summary>
    public AttributeParameters(JObject parametersJObject) : base()
    {
        foreach (var (parameterName, objectParameter) in parametersJObject)
        {
            var parameterObject = objectParameter.CastOrThrow<JObject>(parameterName);
            Add(parameterName, new RalretraServerArgumentModel(parameterObject));
        }
    }
    /// <summary>
    /// Output side: used when a parsed RalretraAttribute's Parameters become JSON, with one model
    /// per argument.
    /// </summary>
    public AttributeParameters(Dictionary<string, RalretraArgument> parameters) : base()
    {
        foreach (var (parameterName, ralretraArgument) in parameters)
        {
            Add(parameterName, new RalretraServerArgumentModel(ralretraArgument));
        }
    }

    public JObject ToJObject()
    {
        var jObject = new JObject();
        foreach (var (paramName, paramModel) in this)
        {
            jObject.Add(paramName, paramModel.ToJObject());
        }

        return jObject;
    }

    public AttributeParameters Clone()
    {
        var clone = new AttributeParameters();
        foreach (var (attrName, attrModel) in this)
        {
            clone.Add(attrName, attrModel.Clone());
        }
        return clone;
    }
}
