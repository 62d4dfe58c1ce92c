/*
 * Converts between NativeAttribute values and the RalretraAttribute or RalretraElement objects
 * described by a RalretraModel. Lookups go through RalretraItemFinder, and byte decoding goes
 * through SelteDor. The two native-to-Ralretra conversions log failures and return null. The
 * command-string and Ralretra-to-native conversions log failures and rethrow them.
 * GetSetSpecifiedData builds the CBOR body that selects attributes for get commands.
 */
using System;
using System.Collections.Generic;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Filters;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Helpers;

public class NativeAttributeConverter
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Returns null both when the model has no matching attribute and when lookup or decoding
    /// throws, so callers must check for null instead of catching. fallbackBasedOnRalretraElement
    /// is passed straight to the finder.
    /// </summary>
    public static RalretraAttribute ConvertToRalretraAttribute(NativeAttribute nativeAttribute, SelteDor selteDor, RalretraModel model, bool fallbackBasedOnRalretraElement = false)
    {
        RalretraAttribute ralretraAttribute;
        try
        {
            ralretraAttribute = RalretraItemFinder.GetRalretraAttribute(model, nativeAttribute, fallbackBasedOnRalretraElement);

            if (ralretraAttribute == null)
            {
                // The list id appears in the message only when the native attribute has one.
                _logger.Error((nativeAttribute.ListId == null)
                     ? $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId})"
                     : $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId}, listId:{nativeAttribute.ListId.Value})");
                return null;
            }

            // Raw attributes keep the bytes as they are; all others are decoded by SelteDor.
            if (ralretraAttribute is RawRalretraAttribute rawRalretraAttribute)
                rawRalretraAttribute.RawData = nativeAttribute.Data;
            else
                selteDor.ByteArrayToRalretraAttribute(ralretraAttribute, nativeAttribute.Data);

            return ralretraAttribute;
        }
        catch (Exception ex)
        {
            _logger.Error((nativeAttribute.ListId == null)
                    ? $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId}), error:{ex.Message}"
                    : $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId}, listId:{nativeAttribute.ListId.Value}), error:{ex.Message}");
        }

        return null;
    }

    public static RalretraElement ConvertToRalretraElement(NativeAttribute nativeAttribute, SelteDor selteDor, RalretraModel model)
    {
        try
        {
            // The found element is filled in place from the data bytes. Any exception from lookup
            // or decoding is logged and turned into a null result.
            RalretraElement element = RalretraItemFinder.GetItem(model, nativeAttribute);
            selteDor.ByteArrayToRalretraElement(element, nativeAttribute.Data);

            return element;
        }
        catch (Exception ex)
        {
            _logger.Error((nativeAttribute.ListId == null)
                    ? $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId}), error:{ex.Message}"
                    : $"Could not convert native attribute(familyId:{nativeAttribute.FamilyId}, attributeId:{nativeAttribute.AttributeId}, listId:{nativeAttribute.ListId.Value}), error:{ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Parses the command string into a filter, finds the matching attribute in the model and
    /// copies the filter's argument values onto its parameters. Unlike the native overload, a
    /// failure is logged with the command text and then rethrown.
    /// </summary>
    public static RalretraAttribute ConvertToRalretraAttribute(string cmd, RalretraModel model)
    {
        try
        {
            var filter = new RalretraAttributeFilter(cmd);            
            var foundAttribute = RalretraItemFinder.GetRalretraAttribute(model, filter);
            return Populate(foundAttribute, filter);
        }
        catch (Exception)
        {
            _logger.Error("Could not convert following command to ralretraAttribute: " + cmd);
            throw;
        }
    }

    public static NativeAttribute ConvertToNativeAttribute(RalretraAttribute a, SelteDor selteDor)
    {
        try
        {
            // ListId stays null for an attribute outside a list; otherwise it comes from the
            // list's index.
            uint? familyAndListId = null;
            if (a.List != null)
            {
                familyAndListId = a.List.GetListIndex();
            }

            uint? index;

            // An index parameter whose value can't be cast to uint leaves Index null.
            if (!a.IndexParameter.TryCastValue<uint>(out uint toucanIndexValue))
                index = null;
            else
                index = toucanIndexValue;

            // The object initializer runs after the NativeAttribute(a) constructor, so the Index
            // and ListId set here replace whatever that constructor assigned.
            return new NativeAttribute(a)
            {
                Index = index,
                ListId = familyAndListId,
            };
        }
        catch (Exception)
        {
            _logger.Error($"Could not convert following ralretraAttribute to native attribute: {a}");
            throw;
        }
    }

    /// <summary>
    /// Builds a CBOR map with the single key "f", whose value holds one uint list per selected
    /// command. Only commands whose Tags equal -1 are included; with none, the map still holds an
    /// empty list.
    /// </summary>
    internal static byte[] GetSetSpecifiedData(IEnumerable<NativeAttributesGetCommand> items)
    {
        var selector = new Dictionary<string, List<List<uint>>>();
        var familyArray = new List<List<uint>>();
        selector.Add("f", familyArray);

        foreach (var item in items)
        {
            if (item.Tags == -1)
                familyArray.Add(item.AsGetSpecifiedFormat());
        }
        return CborDahomeyDecoder.Serialize(selector);
    }

    /// <summary>
    /// Each filter argument is written to the index parameter when its key matches that parameter's
    /// name, and also to the parameter with the same key, so one argument can set both. Arguments
    /// that match neither are ignored. The attribute passed in is changed and then returned.
    /// </summary>
    private static RalretraAttribute Populate(RalretraAttribute a, RalretraAttributeFilter filter)
    {
        foreach (var argument in filter.Arguments)
        {
            if (a.IndexParameter.Name == argument.Key)
            {
                a.IndexParameter.Value = argument.Value;
            }

            if (a.Parameters.ContainsKey(argument.Key))
            {
                a.Parameters[argument.Key].Value = argument.Value;
            }
        }

        return a;
    }
}
