using JalveLor.Interfaces;

namespace JalveLor.FirmwareUpdate
{
    /// <summary>
    /// Class that represents skipping a software.
    /// </summary>
    public class SwSkipArgs
    {
        /// <summary>
        /// SoftwareType to update.
        /// </summary>
        public SoftwareType SoftwareType { get; set; }

        /// <summary>
        /// Message for the skipped sw
        /// </summary>
        public string Message { get; set; }
    }
}
