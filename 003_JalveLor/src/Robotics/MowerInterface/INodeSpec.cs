using System;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Specifies a mower board/node configuration. Defines information
///     needed to identify device by hardware based on type, version and name.
/// </summary>
public interface INodeSpec
{
    /// <summary>
    ///     Gets the device Type.
    /// </summary>
    public int Type { get; }

    /// <summary>
    ///     Gets the device Name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///     Gets the board version
    /// </summary>
    public Version BoardType { get; }
}
