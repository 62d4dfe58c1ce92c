/*
 * Answers commands whose out parameters come from mower model properties marked with command
 * attributes, keyed by "Family.Command". The mappings for a request are narrowed to those whose
 * NodeName equals the linked node's StaticName. Each remaining mapping fills its named out
 * parameter. A cached RalretraModel must exist for the node, although only its presence is
 * checked. Exceptions are logged and the request is declined.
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

internal class ReflectionCommandAttributeManager : RalretraManagerBase
{
    private readonly IReadOnlyDictionary<string, FlatAttributeMapping<MowerCommandAttribute>[]> _mowerCommandAttributeMappings;
    private readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public ReflectionCommandAttributeManager(DemoMower demoMower) : base(demoMower)
    {
        var type = demoMower.MowerModel.GetType();
        // The key uses a dot separator, unlike ReflectionAttributeManager; TryHandleGet builds its
        // lookup key in the same format.
        _mowerCommandAttributeMappings =
            type.GetFlatMowerCommandAttributeMapping()
                .GroupBy(mapping => $"{mapping.Attribute.Family}.{mapping.Attribute.Command}")
                .ToDictionary(g => g.Key, g => g.ToArray());
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request,
        [NotNullWhen(true)] out RalretraElement? response)
    {
        try
        {
            // Only the presence of the model is checked; its contents are not used by this
            // manager.
            var ralretraModel = _demoMower.GetCachedRalretraModel(nodeLink);
            if (ralretraModel == null)
            {
                response = null;
                return false;
            }

            if (TryHandleGet(nodeLink, request, out response))
            {
                return true;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, $"{nameof(ReflectionCommandAttributeManager)} failed to handle {request.FamilyAndCommand}");
        }

        response = null;
        return false;
    }

    private bool TryHandleGet(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (!_mowerCommandAttributeMappings.TryGetValue($"{request.Family}.{request.Command}", out var mappings))
        {
            response = null;
            return false;
        }

        // One command can map to different properties per node; given two mappings with different
        // NodeName values, only the one equal to this node's StaticName answers.
        mappings = mappings
            .Where(mapping => mapping.Attribute.NodeName == nodeLink.Node.StaticName)
            .ToArray();

        // The command is known but not for this node, so a warning is logged and the request is
        // passed on to later managers.
        if (mappings.Length == 0)
        {
            _logger.Warn($"No matching command attribute mappings found for {request.Family}.{request.Command} on static node name {nodeLink.Node.StaticName}");
            response = null;
            return false;
        }

        response = request.CloneAsResponse();

        foreach (var mapping in mappings)
        {
            // Command mappings are always read without an index.
            response.OutParameters[mapping.Attribute.ParameterName].Value = mapping.GetValue(_demoMower.MowerModel, null);
        }

        return true;
    }
}
