namespace JalveLor.FirmwareUpdate
{
    /// <summary>
    /// Class that represents a software update.
    /// </summary>
    public class SwUpdateArgsEx
    {
        /// <summary>
        /// SoftwareType to update.
        /// </summary>
        public string SoftwareType { get; set; }

        /// <summary>
        /// File name of the HEX file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// File size
        /// </summary>
        public uint ImageSize { get; set; }
    }
}
