namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Describes a Typedef Bit Element
    /// </summary>
    public class RalretraTypeBitElement
    {
        /// <summary>
        /// Gets or sets the key of the element.
        /// </summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description of the element.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        public RalretraTypeElement Type { get; set; } = new();
    }
}
