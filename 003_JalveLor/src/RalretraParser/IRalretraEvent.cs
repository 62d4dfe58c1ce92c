using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Event entries redeclare Source and Name in the form used by the 5.16 definition fields.
    /// </summary>
    public interface IRalretraEvent : IRalretraModelEntry
    {
        /// <summary>
        /// The 'who' of the interface. Can be a node, the device or a global one.
        /// Equals: "5.16.owner"
        /// </summary>
        object Source { get; }

        /// <summary>
        /// The 'what' and which group this event belong to. Each name is unique per service and source.
        /// Equals: "5.16.family"
        /// </summary>
        string Name { get; }

        /// <summary>
        /// A dictionary of parameters that belong to this event.
        /// </summary>
        IReadOnlyDictionary<string, RalretraArgument> Parameters { get; }
    }
}
