using JalveLor.Interfaces;

namespace JalveLor.FirmwareUpdate
{
    /// <summary>
    /// Class that represents a software update.
    /// </summary>
    public class SwUpdateArgs
    {
        /// <summary>
        /// SoftwareType to update.
        /// </summary>
        public SoftwareType SoftwareType { get; set; }

        /// <summary>
        /// File name of the HEX file.
        /// </summary>
        public string FileName { get; set; }
                
        /// <summary>
        /// Size to update.
        /// </summary>
        public uint ImageSize { get; set; }
    }
}
