/*
 * Writes attributes one at a time. Each one becomes a text command built from its Set element name
 * and name:value arguments, which is sent through the send helper. The result tells whether every
 * write went through.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.InternalAttributes.Producers;

/// <summary>
/// Writes attributes one by one through each attribute's Set element, with the attribute's index
/// and parameters as its arguments.
/// </summary>
internal class NormalAttributeSetter : IAttributeSetter
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly List<RalretraAttribute> _attributes;
    private readonly ISendHelper _sendHelper;

    public NormalAttributeSetter(List<RalretraAttribute> attributes, ISendHelper sendHelper)
    {
        _attributes = attributes;
        _sendHelper = sendHelper;
    }

    /// <summary>
    /// Every attribute is tried; false when any has no Set element or is refused.
    /// </summary>
    public async Task<bool> SetAttributesAsync(CancellationToken cancellationToken = default)
    {
        var success = true;
        foreach (var attribute in _attributes)
        {
            // Cancellation is checked before each attribute, so a cancel stops between sends, and
            // writes already made stay made.
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(attribute.Set))
            {
                _logger.Error($"Attribute {attribute.Family}/{attribute.Name} has no Set element");
                success = false;
                // Only this attribute is skipped; the loop goes on with the rest.
                continue;
            }

            var arguments = new List<string>();
            // For a list attribute the index comes first, under the ParamIndex name. For example,
            // Set "SetGain", ParamIndex "idx" with text "2" and one parameter "gain" with text "5"
            // give "SetGain(idx:2, gain:5)".
            if (!string.IsNullOrEmpty(attribute.ParamIndex))
                arguments.Add($"{attribute.ParamIndex}:{attribute.IndexParameter.ValueAsText}");
            arguments.AddRange(attribute.Parameters.Select(p => $"{p.Key}:{p.Value.ValueAsText}"));

            // With no index and no parameters the command is the Set name followed by "()".
            var response = await _sendHelper.SendAsync($"{attribute.Set}({string.Join(", ", arguments)})");
            if (response.Failed)
            {
                _logger.Error($"Setting attribute {attribute.Family}/{attribute.Name} failed");
                success = false;
            }
        }

        return success;
    }

    public override string ToString() => $"{nameof(NormalAttributeSetter)}: {_attributes.Count} attributes";
}
