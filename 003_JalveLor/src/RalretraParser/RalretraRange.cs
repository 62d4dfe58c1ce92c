using System.Collections.Generic;

namespace JalveLor.RalretraParser;

/// <summary>
/// Definition describing a RALRETRA attribute value range.
/// </summary>
public class RalretraRange
{
    /// <summary>
    /// The sentinels are the extreme int values, so a range that actually reaches int.MinValue or
    /// int.MaxValue counts as unassigned.
    /// </summary>
    internal const int InvalidStart = int.MinValue;
    internal const int InvalidStop = int.MaxValue;

    /// <summary>
    /// Indicates if the range is assigned.
    /// If not, it is set to default.
    /// </summary>
    public bool IsAssigned => Start > InvalidStart && Stop < InvalidStop;

    /// <summary>
    /// Ranges values.
    /// </summary>
    public List<string>? Params { get; set; }

    /// <summary>
    /// Ranges enumeration values definition.
    /// </summary>
    public RalretraDictionary? Dictionary { get; set; }

    /// <summary>
    /// Gets or sets the length descriptor
    /// </summary>
    public RalretraLength? Length { get; set; }

    /// <summary>
    /// Creates a deep clone of this <see cref="RalretraRange"/> instance.
    /// </summary>
    public RalretraRange Clone()
    {
        // Params is copied into a new list and Dictionary and Length are cloned, so changing the
        // clone leaves this range unaffected.
        return new RalretraRange()
        {
            Params = Params == null ? null : [..Params],
            Dictionary = Dictionary?.Clone(),
            Length = Length?.Clone(),
            Type = Type,
            Get = Get,
            Start = Start,
            Stop = Stop
        };
    }

    /// <summary>
    /// Gets or sets the lower value limit.
    /// </summary>
    public int Start { get; set; } = InvalidStart;

    /// <summary>
    /// Gets or sets the upper value limit.
    /// </summary>
    public int Stop { get; set; } = InvalidStop;

    /// <summary>
    /// Gets or sets the type of the value range.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the selected range item.
    /// </summary>
    public string Get { get; set; } = string.Empty;
}
