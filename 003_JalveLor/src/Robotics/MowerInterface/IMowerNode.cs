using System;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Interface that defines a node.
/// </summary>
public interface IMowerNode
{
    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the identifier.
    /// </summary>
    public uint? Id { get; set; }

    /// <summary>
    ///     Gets or sets the type.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    ///     Gets the link identifier.
    /// </summary>
    [Obsolete("Use Id instead.")]
    public uint? LinkId { get; }
}
