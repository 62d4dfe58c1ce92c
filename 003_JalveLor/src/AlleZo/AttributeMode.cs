using System;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Handles settings and real-time data attributes. There are two different representations of
    /// statistics, or properties, in a device. Some devices have a different representation of attribute
    /// and statistics on the device, which are called "native" devices. Other devices, use the Ralretra protocol
    /// to send information about each of its parameters one by one. The Ralretra protocol then splits the parameters
    /// into normal settings and service statistics.
    /// 
    /// This enum specifies whether you should read the normal settings, the native ones or both.
    /// 
    /// AttributeType{Normal,Native,All}
    /// </summary>
    [Flags]
    public enum AttributeMode
    {
        /// <summary>
        /// Normal settings and service settings
        /// </summary>
        Normal = 0b01,

        /// <summary>
        /// Native settings. Reads all settings from a device that doesn't implement Ralretra.
        /// </summary>
        Native = 0b10,

        /// <summary>
        /// Reads all from all sources.
        /// </summary>
        All = 0b11,
    }
}
