/*
 * Connects the JSON models to the native attribute handler. ConvertToAttributes matches families,
 * attributes and lists against a RalretraModel definition. It then fills parameter and index
 * values on CloneElement results. SetNativeAttributesJsonAsync sends attributes to the handler and
 * wraps the outcome as an Ok or error response. The two exception types report a name the
 * definition lacks, or a JSON value whose type does not fit a parameter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Models;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraServer.Json;
using Extensions = JalveLor.RalretraServer.Json.Extensions;

namespace JalveLor.RalretraServer;

public static class RalretraServerHelper
{
    /// <summary>
    /// Ten seconds by default; a static value shared by every call to SetNativeAttributesJsonAsync.
    /// </summary>
    public static int TimeoutMs { get; set; } = 10 * 1000;

    public static async Task<RalretraServerMessageResponse> SetNativeAttributesJsonAsync(NativeAttributesHandler nativeAttributesHandler, List<RalretraAttribute> ralretraAttributes, CancellationToken cancellationToken, NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set)
    {
        // The positional literals true and false are passed through as they stand; their
        // meaning is defined by SetAttributesAsync.
        var nativeAttributeSetResult = await nativeAttributesHandler.SetAttributesAsync(ralretraAttributes, cancellationToken, TimeoutMs, true, NativeAttributesHandler.DefaultMaxCmdLength, setMethod, false);
        if (nativeAttributeSetResult.Success)
        {
            // The success text follows setMethod, and any other method falls back to "SET
            // successful".
            return new RalretraServerMessageResponse()
            {
                Message = setMethod switch
                {
                    NativeAttributesSetMethod.Set => "SET successful",
                    NativeAttributesSetMethod.SetApply => "APPLY successful",
                    NativeAttributesSetMethod.SetAdd => "ADD successful",
                    _ => "SET successful",
                },
                ResponseResult = ResponseResult.Ok
            };
        }

        // A failed set returns the handler's Error text inside an ErrorResponse.
        return new ErrorResponse() { Message = nativeAttributeSetResult.Error };
    }

    /// <summary>
    /// Throws RalretraServerParseException on the first family, attribute, list or parameter name not
    /// found in the definition, so nothing partial is returned.
    /// </summary>
    public static List<RalretraAttribute> ConvertToAttributes(RalretraModel ralretraModel, NativeAttributesJsonModel nativeAttributesJson)
    {
        var attributes = new List<RalretraAttribute>();
        foreach (var (familyName, familyModel) in nativeAttributesJson.Families)
        {
            foreach (var (attributeName, attributeParametersModel) in familyModel.Attributes)
            {
                // The first definition entry with the same Family and Name is the one used.
                var ralretraAttribute = ralretraModel.Attributes.FirstOrDefault(a => a.Family == familyName && a.Name == attributeName);
                if (ralretraAttribute == null)
                {
                    throw new RalretraServerParseException($"Could not find attribute/list with name={familyName}.{attributeName} in Ralretra-definition {ralretraModel.Version}");
                }

                attributes.Add(ConvertWithValues(ralretraAttribute, familyName, attributeName, attributeParametersModel));
            }

            foreach (var (listName, listModel) in familyModel.Lists)
            {
                var ralretraAttributeList = ralretraModel.AttributeLists.FirstOrDefault(a => a.Family == familyName && a.Name == listName);
                if (ralretraAttributeList == null)
                {
                    throw new RalretraServerParseException($"Could not find attribute/list with name={familyName}.{listName} in Ralretra-definition {ralretraModel.Version}");
                }

                // Each list expands into one attribute per index and attribute name.
                var attrs = GetListAttributes(ralretraModel, ralretraAttributeList, listModel);
                attributes.AddRange(attrs);
            }
        }

        return attributes;
    }

    /// <summary>
    /// Walks every index and every attribute under it. For example, Ports
    /// {"1":{Speed,Mode},"2":{Speed}} yields three attributes, each carrying its index string.
    /// Attribute names are looked up among all definition attributes of the list's family.
    /// </summary>
    private static List<RalretraAttribute> GetListAttributes(RalretraModel ralretraModel, RalretraAttributeList ralretraAttributeList, AttributeListJsonModel listModel)
    {
        var attributes = new List<RalretraAttribute>();
        foreach (var (indexString, indexModel) in listModel)
        {
            foreach (var (attributeName, attributeParametersModel) in indexModel)
            {
                var ralretraAttribute = ralretraModel.Attributes.FirstOrDefault(a => a.Family == ralretraAttributeList.Family && a.Name == attributeName);
                if (ralretraAttribute == null)
                {
                    throw new RalretraServerParseException($"Could not find attribute with name={ralretraAttributeList.Family}.{attributeName} in Ralretra-definition {ralretraModel.Version}");
                }

                attributes.Add(ConvertWithValues(ralretraAttribute, ralretraAttributeList.Family, attributeName, attributeParametersModel, indexString));
            }
        }

        return attributes;
    }

    private static RalretraAttribute ConvertWithValues(RalretraAttribute ralretraAttribute, string familyName, string attributeName, AttributeParameters attributeParametersModel, string? indexString = null)
    {
        // Values are assigned on what CloneElement returns, not on the entry held by
        // ralretraModel. Parameters absent from the JSON keep the values the clone already has.
        ralretraAttribute = ralretraAttribute.CloneElement();
        foreach (var (parameterName, serverParameter) in attributeParametersModel)
        {
            // A JSON parameter name the attribute does not define stops the whole conversion.
            if (!ralretraAttribute.Parameters.TryGetValue(parameterName, out var ralretraArgument))
            {
                throw new RalretraServerParseException($"Could not find parameter {parameterName} under attribute {familyName}.{attributeName}");
            }

            ralretraArgument.Value = ConvertJsonValueToRalretraType(serverParameter.ValueAsDynamic, ralretraArgument, familyName, attributeName, parameterName);
        }

        if (indexString != null)
        {
            if (ralretraAttribute.IndexParameter == null)
            {
                throw new RalretraServerParseException("Expected index parameter in attribute: " + familyName + "." + attributeName);
            }

            // Enum names are tried before integers, matching Convert, which writes enum indexes by
            // key name; a string that fits neither throws.
            if (ralretraAttribute.IndexParameter.Type.TryConvertToRalretraEnumValue(indexString, out var enumResult))
            {
                ralretraAttribute.IndexParameter.Value = enumResult;
            }
            else if (ralretraAttribute.IndexParameter.Type.TryConvertToIntegerType(indexString, out var integerResult))
            {
                ralretraAttribute.IndexParameter.Value = integerResult;
            }
            else
            {
                throw new RalretraServerParseException($"Failed to cast index value: {indexString} to type {ralretraAttribute.IndexParameter.Type} (under {familyName}.{attributeName})");
            }
        }

        return ralretraAttribute;
    }

    /// <summary>
    /// Tries three steps in order: an enum key name when the type is an enum, then an integer
    /// conversion, then the switch on the simple type. Only a value that none of these accept
    /// throws the mismatch exception.
    /// </summary>
    private static object ConvertJsonValueToRalretraType(object objectValue, RalretraArgument ralretraArgument, string familyName, string attributeName, string parameterName)
    {
        if (ralretraArgument.Type.IsEnum && ralretraArgument.Type.TryConvertToRalretraEnumValue(objectValue.ToString(), out var enumValue))
        {
            return enumValue;
        }

        if (ralretraArgument.Type.TryConvertToIntegerType(objectValue, out var integerValue))
        {
            return integerValue;
        }

        return ralretraArgument.Type.SimpleType switch
        {
            RalretraSimpleType.UnixTime => Convert.ToInt32(objectValue),
            RalretraSimpleType.UCS2 or RalretraSimpleType.Ascii when objectValue is string => objectValue.ToString(),
            RalretraSimpleType.Bool or RalretraSimpleType.Bit when objectValue is bool => objectValue,
            _ => throw new RalretraServerParseArgumentsMismatchException(objectValue.GetType(), ralretraArgument.Type.SimpleType, familyName, attributeName, parameterName)
        };
    }
}

/// <summary>
/// The message names the JSON value's .NET type, the expected simple type, and the attribute and
/// parameter where they differed.
/// </summary>
public class RalretraServerParseArgumentsMismatchException : RalretraServerParseException
{
    public RalretraServerParseArgumentsMismatchException(Type jsonType, RalretraSimpleType ralretraType, string familyName, string attributeName, string parameterName) :
        base($"Parameter type mismatch: JSON-type was {jsonType.Name}, expected type was {ralretraType} [attribute: {familyName}.{attributeName}, parameter: {parameterName}]")
    {
    }
}

/// <summary>
/// Base type for the conversion failures here; it derives from JalveLorException, so callers
/// catching that type also catch these.
/// </summary>
public class RalretraServerParseException : JalveLorException
{
    public RalretraServerParseException(string msg) : base(msg)
    {
    }
}
