/*
 * Answers get-attribute and list-size requests by reading properties of the mower model through
 * reflection. The constructor groups attribute mappings by "Family/AttributeName" and list
 * mappings by "Family/ListName". For each request, the node's cached RalretraModel is searched for
 * the attribute or list whose Get command matches. Its mappings are then found under the same key
 * and the values read from MowerModel. Exceptions are logged and the request is declined.
 */
using Robotics.DemoMower.Models;
using Robotics.DemoMower.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JalveLor.RalretraParser;
using NLog;

namespace Robotics.DemoMower.RalretraManagers;

public class ReflectionAttributeManager : RalretraManagerBase
{
    /// <summary>
    /// Several model properties can share one key, one per out parameter of the same get command.
    /// </summary>
    private readonly IReadOnlyDictionary<string, FlatAttributeMapping<MowerAttributeAttribute>[]> _attributeMappings;
    private readonly IReadOnlyDictionary<string, FlatAttributeMapping<MowerAttributeListAttribute>[]> _listMappings;
    private readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public ReflectionAttributeManager(DemoMower demoMower) : base(demoMower)
    {
        var type = demoMower.MowerModel.GetType();
        // GroupBy yields distinct keys, so ToDictionary cannot fail on duplicates.
        _attributeMappings =
            type.GetFlatAttributeMapping()
                .GroupBy(mapping => $"{mapping.Attribute.Family}/{mapping.Attribute.AttributeName}")
                .ToDictionary(g => g.Key, g => g.ToArray());

        _listMappings =
            type.GetFlatAttributeListMapping()
                .GroupBy(mapping => $"{mapping.Attribute.Family}/{mapping.Attribute.ListName}")
                .ToDictionary(g => g.Key, g => g.ToArray());
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request,
        [NotNullWhen(true)] out RalretraElement? response)
    {
        try
        {
            var ralretraModel = _demoMower.GetCachedRalretraModel(nodeLink);
            // Without a cached model for this node, no request can be matched, so it is declined.
            if (ralretraModel == null)
            {
                response = null;
                return false;
            }

            // Handle attribute requests (just get-attribute for now)
            if (TryHandleGetAttribute(ralretraModel, request, out response))
            {
                return true;
            }

            // Handle list size requests 
            if (TryHandleListCountCommand(ralretraModel, request, out response))
            {
                return true;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, $"{nameof(ReflectionAttributeManager)} failed to handle {request.FamilyAndCommand}");
        }

        response = null;
        return false;
    }

    private bool TryHandleGetAttribute(RalretraModel ralretraModel, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        // Takes the first attribute descriptor whose Get command equals the request's family and
        // command.
        var attribute = ralretraModel.Attributes.FirstOrDefault(a => a.Get == request.FamilyAndCommand);
        if (attribute == null)
        {
            response = null;
            return false;
        }

        // The key built from the descriptor must match the "Family/AttributeName" format used in
        // the constructor; an attribute with no model mapping is declined.
        if (!_attributeMappings.TryGetValue($"{attribute.Family}/{attribute.Name}", out var mappings))
        {
            response = null;
            return false;
        }

        // Get the (optional) index parameter.
        string? index = null;
        if (!string.IsNullOrEmpty(attribute.ParamIndex))
            index = request.InParameters[attribute.ParamIndex]!.ValueAsInt64.ToString();

        response = request.CloneAsResponse();

        // With one mapping, the value goes to the response's only out parameter whatever its name;
        // Single throws unless there is exactly one, and HandleRequest catches it. With several
        // mappings, each one addresses its out parameter by ParameterName.
        if (mappings.Length == 1)
        {
            response.OutParameters
                .Single().Value.Value = mappings.Single().GetValue(_demoMower.MowerModel, index);
        }
        else
        {
            foreach (var mapping in mappings)
            {
                response.OutParameters[mapping.Attribute.ParameterName]
                    .Value = mapping.GetValue(_demoMower.MowerModel, index);
            }
        }

        return true;
    }

    private bool TryHandleListCountCommand(RalretraModel ralretraModel, RalretraElement request,
        [NotNullWhen(true)] out RalretraElement? response)
    {
        // Matches by family prefix, so every list whose key starts with the request family is
        // checked in turn.
        foreach (var mappingListName in _listMappings.Keys.Where(listName => listName.StartsWith(request.Family)))
        {
            // The descriptor is matched with the same "Family/Name" key format; because the family
            // match above is a prefix test, a request family "Map" would also check a key such as
            // "MapExtra/Items", and the Get comparison below filters those out.
            var ralretraAttributeList = ralretraModel.AttributeLists.FirstOrDefault(al => $"{al.Family}/{al.Name}" == mappingListName);
            // This really shouldn't happen, but just in case we didn't find it..
            if (ralretraAttributeList == null)
            {
                continue;
            }

            // We call GetListCount on demand (instead of caching it), since it might change
            // throughout the life of the DemoMower..

            if (ralretraAttributeList.IndexParam.Type.Range is { } range)
            {
                // Special command for calculating list size..
                if (range.Type == "sizeQuery" && request.FamilyAndCommand == range.Get)
                {
                    // The first list whose range is a sizeQuery with a Get equal to this request
                    // answers it.
                    return TryHandleListSizeQuery(mappingListName, request, out response);
                }
            }
        }

        // No list of this family has a size query matching the command.
        response = null;
        return false;
    }

    private bool TryHandleListSizeQuery(string listName, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        // Only the first mapping in the list's group is used to obtain the count.
        var listCount = _listMappings[listName].First().GetListCount(_demoMower.MowerModel);

        response = request.CloneAsResponse();
        // Single throws unless the response has exactly one out parameter; the exception is caught
        // and logged in HandleRequest.
        response.OutParameters.Single().Value.Value = listCount;
        return true;
    }
}
