namespace JalveLor.AlleZo.EmbeddedConfig
{
    /// <summary>
    /// Supported config embedded formats. Embedded configuration or simply 'embedded' configuration, is the format where a collection of
    /// Ralretra commands are embedded in a file that can be parsed and sent to a USB port.
    /// </summary>
    public enum ConfigFormat{
        /// <summary>
        /// Plain text-based JSON format.
        /// </summary>
        Json,
        
        /// <summary>
        /// The embedded format has not been finalized yet, the cbor format is a work in progress to support binary conversion.
        /// </summary>
        Cbor
    }
}
