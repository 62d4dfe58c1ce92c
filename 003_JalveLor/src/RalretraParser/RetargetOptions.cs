using System;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// The options for the RetargetResponse method.
    /// </summary>
    [Flags]
    public enum RetargetOptions
    {
        /// <summary>
        /// Flags that can be combined with a bitwise OR.
        /// </summary>
        None                   = 0,
        /// <summary>
        /// Lets retargeting go ahead when an attribute is missing, instead of failing.
        /// </summary>
        IgnoreMissingAttribute = 1
    }
}
