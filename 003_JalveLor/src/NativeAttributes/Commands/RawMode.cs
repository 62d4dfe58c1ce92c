using System.Linq;

namespace JalveLor.NativeAttributes.Commands
{
    /// <summary>
    /// Specify which ralretra elements to include in native response.
    /// From 4.2 in Jalvelor we change from legacy mode (None of types) to include all and if ioparameters is set.
    /// The default mode will be default for the given device type.
    /// </summary>
    public enum RawMode
    {
        /// <summary>
        /// Values are explicit, so they stay stable if members are added.
        /// </summary>
        None = 0,
        IncludeRawLegacy = 1,
        IncludeRaw = 2,
    }
}
