/*
 * Server-side JSON view of native attributes: families keyed by name, each holding plain
 * attributes and indexed lists, plus an optional Message and ResponseResult. Convert builds it
 * from a get result by grouping items by family, then by list name and index. ConstructErrorModel
 * makes a model that carries only an error. TryFilterSubSet cuts a copy down to one family,
 * attribute, list or list index. Serialization goes through NativeAttributeJsonConverter.
 */
using Newtonsoft.Json;
using NLog;
using JalveLor.NativeAttributes.Models;
using JalveLor.RalretraParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.RalretraServer.Json;

[JsonConverter(typeof(NativeAttributeJsonConverter))]
public class NativeAttributesJsonModel
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    public Dictionary<string, FamilyJsonModel> Families { get; set; } = new();

    [property: JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter)), JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public virtual ResponseResult ResponseResult { get; set; }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? Message { get; set; }

    public static NativeAttributesJsonModel Convert(NativeAttributeGetResult nativeAttributeGetResult)
    {
        var nativeJson = new NativeAttributesJsonModel();

        // A failed result yields only Error and the result's Error text, with no families.
        if (!nativeAttributeGetResult.Success)
        {
            nativeJson.ResponseResult = ResponseResult.Error;
            nativeJson.Message = nativeAttributeGetResult.Error;
            return nativeJson;
        }

        foreach (var ralretraAttribute in nativeAttributeGetResult.Items)
        {
            // Families are created on first use, so the items of one family need not arrive
            // together.
            if (!nativeJson.Families.TryGetValue(ralretraAttribute.Family, out FamilyJsonModel? familyModel))
            {
                familyModel = new FamilyJsonModel();
                nativeJson.Families.Add(ralretraAttribute.Family, familyModel);
            }

            // An empty ParamIndex means a plain attribute; a repeated Family and Name pair makes
            // Dictionary.Add throw.
            if (string.IsNullOrEmpty(ralretraAttribute.ParamIndex))
            {
                familyModel.Add(ralretraAttribute.Name, new AttributeParameters(ralretraAttribute.Parameters));
            }
            else
            {
                // A list is keyed by List.Name and created the first time one of its items
                // appears.
                if (!familyModel.Lists.ContainsKey(ralretraAttribute.List.Name))
                {
                    familyModel.Add(ralretraAttribute.List.Name, new AttributeListJsonModel());
                }

                if (familyModel.Lists[ralretraAttribute.List.Name] is not AttributeListJsonModel attributeListJsonModel)
                {
                    _logger.Error($"Attribute list for {ralretraAttribute.Name} was not the correct type");
                    continue;
                }

                // Enum indexes use the enum key name so they round-trip through
                // TryConvertToRalretraEnumValue on input.
                var indexString = ralretraAttribute.IndexParameter.Type.IsEnum ? ralretraAttribute.IndexParameter.EnumKeyValue : ralretraAttribute.IndexParameter.ValueAsString;
                // Items sharing an index go into the same entry: Speed and Mode at index 2 of
                // Ports both end up under Ports["2"].
                AttributeListItemJsonModel attributeListItemJsonModel;
                if (attributeListJsonModel.ContainsKey(indexString))
                {
                    attributeListItemJsonModel = attributeListJsonModel[indexString];
                }
                else
                {
                    attributeListItemJsonModel = new AttributeListItemJsonModel();
                    attributeListJsonModel.Add(indexString, attributeListItemJsonModel);
                }

                attributeListItemJsonModel.Add(ralretraAttribute.Name, new AttributeParameters(ralretraAttribute.Parameters));
            }
        }
        return nativeJson;
    }

    public static NativeAttributesJsonModel ConstructErrorModel(string errorMessage)
    {
        return new NativeAttributesJsonModel()
        {
            Message = errorMessage,
            ResponseResult = ResponseResult.Error
        };
    }

    /// <summary>
    /// The filter path is Family, Family/AttributeOrList or Family/List/Index, and any parts past
    /// the third are ignored. The family is cloned before pruning, so this model is never changed.
    /// subSet is null whenever false is returned.
    /// </summary>
    public bool TryFilterSubSet(string filter, out NativeAttributesJsonModel? subSet)
    {
        string? familyName = null;
        string? attributeNameOrList = null;
        string? index = null;

        // Trimming and dropping empty parts make "/Net//Ports/" read as ["Net","Ports"]; a blank
        // filter gives no parts and returns false.
        var parts = filter.Trim().Split('/', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length <= 0) {
            familyName = null;
        }
        else {
            familyName = parts[0];
        }

        if (parts.Length <= 1) {
            attributeNameOrList = null;
        }
        else {
            attributeNameOrList = parts[1];
        }

        if (parts.Length <= 2) {
            index = null;
        }
        else {
            index = parts[2];
        }

        FamilyJsonModel? family;
        if (familyName is null || !Families.TryGetValue(familyName, out family))
        {
            subSet = null;
            return false;
        }

        family = family.Clone();
        var subSetModel = new NativeAttributesJsonModel();
        subSetModel.Families.Add(familyName, family);
        if (attributeNameOrList == null)
        {
            //Families match
            subSet = subSetModel;
            return true;
        }

        // Attributes are checked first, so a name found there wins over a list of the same name,
        // and any index part is ignored.
        if (family.Attributes.ContainsKey(attributeNameOrList))
        {
            //A foud attribute exists in "Attributes"
            family.Lists.Clear();

            // Keys are copied with ToList because removing from a Dictionary while enumerating it
            // throws.
            var keys = family.Attributes.Keys.ToList();
            foreach (var key in keys)
            {
                if (key != attributeNameOrList)
                {
                    family.Attributes.Remove(key);
                }
            }
            
            subSet = subSetModel;
            return true;
        }

        if (!family.Lists.TryGetValue(attributeNameOrList, out AttributeListJsonModel? list))
        {
            //No match
            subSet = null;
            return false;
        }

        //Attribute list exists in "Lists"
        //Remove from "Attributes"
        family.Attributes.Clear();

        var listKeys = family.Lists.Keys.ToList();
        foreach (var key in listKeys)
        {
            if (key != attributeNameOrList)
            {
                family.Lists.Remove(key);
            }
        }

        if (index == null)
        {
            subSet = subSetModel;
            return true;
        }

        // For example, "Net/Ports/2" leaves only family Net, list Ports and its entry "2"; an
        // index not in the list returns false.
        if (list.ContainsKey(index))
        {
            var listIndexKeys = list.Keys.ToList();
            foreach (var key in listIndexKeys)
            {
                if (key != index)
                {
                    list.Remove(key);
                }
            }

            subSet = subSetModel;
            return true;
        }

        subSet = null;
        return false;
    }
}
