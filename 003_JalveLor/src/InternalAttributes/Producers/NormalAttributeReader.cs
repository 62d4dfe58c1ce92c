using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Reads attributes the normal way: each attribute's Get element is sent through the send helper
/// (with the list index for list attributes) and its response values fill the attribute's
/// parameters.
/// </summary>
internal static class NormalAttributeReader
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Attributes with no Get element, or marked raw only, cannot be read this way.
    /// </summary>
    public static bool IsReadable(RalretraAttribute attribute) =>
        !string.IsNullOrEmpty(attribute.Get) && !(attribute.Protocol?.RawOnly ?? false);

    /// <summary>
    /// Reads a clone of the attribute; null (logged) when the device refuses the read.
    /// </summary>
    public static async Task<RalretraAttribute?> ReadAsync(ISendHelper sendHelper, RalretraModel ralretraModel, RalretraAttribute attribute, object? indexValue,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!ralretraModel.Elements.TryGetValue(attribute.Get, out var getElement))
        {
            throw new JalveLorInvalidOperationException($"Could not find Get-element \"{attribute.Get}\" of attribute {attribute.Family}/{attribute.Name}");
        }

        var clone = attribute.CloneElement();
        var request = getElement.CloneElement();
        if (indexValue != null)
        {
            clone.IndexParameter.Value = indexValue;
            request.InParameters[attribute.ParamIndex].Value = indexValue;
        }

        var response = await sendHelper.SendAsync(request.RequestAsText());
        if (response.Failed)
        {
            _logger.Warn($"Reading attribute {attribute.Family}/{attribute.Name} failed");
            return null;
        }

        foreach (var (name, value) in response)
        {
            if (clone.Parameters.TryGetValue(name, out var argument))
            {
                argument.Value = value.TypedValue;
            }
        }

        return clone;
    }

    /// <summary>
    /// Index values of an attribute list: those of its enum index, or 0..size-1 from its size query.
    /// </summary>
    public static async Task<IReadOnlyList<object>> GetIndexValuesAsync(ISendHelper sendHelper, RalretraModel ralretraModel, RalretraAttributeList list)
    {
        var indexType = list.IndexParam.Type;
        if (indexType.IsEnum)
        {
            return indexType.EnumElements.Select(e => (object)e.Value).ToList();
        }

        if (indexType.Range?.Type == "sizeQuery" && ralretraModel.Elements.TryGetValue(indexType.Range.Get, out var sizeQuery))
        {
            var response = await sendHelper.SendAsync(sizeQuery.CloneElement().RequestAsText());
            if (response.Failed || response.Count != 1)
            {
                throw new JalveLorInvalidOperationException($"Size query {indexType.Range.Get} of list {list.Family}/{list.Name} failed");
            }

            var size = Convert.ToInt32(response.Values.Single().TypedValue);
            return Enumerable.Range(0, size).Select(i => (object)i).ToList();
        }

        throw new JalveLorInvalidOperationException($"Cannot tell the indexes of list {list.Family}/{list.Name}");
    }

    /// <summary>
    /// Drops attributes an earlier producer already gave.
    /// </summary>
    public static IEnumerable<RalretraAttribute> ExceptExisting(IEnumerable<RalretraAttribute> attributes, IEnumerable<RalretraAttribute> existingResults)
    {
        var existing = existingResults.Select(a => a.GetAttributePath()).ToHashSet();
        return attributes.Where(a => !existing.Contains(a.GetAttributePath()));
    }
}
