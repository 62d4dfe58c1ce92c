namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    /// <summary>
    /// With attribute compilation, which is still an experimental feature, an attribute is compiled when it
    /// is loaded from the model definition. When the request is sent, the response data will then be parsed by using one of these methods
    /// instead of using the generic byte parser.
    ///
    /// This also allows us to add new ways to handle the parsed data, which also has to be supported by the IRalretraAdvancedResponse interface. Therefore,
    /// the supported methods for parsed data are also defined as an enum.
    /// </summary>
    public enum CompiledAttributeType
    {
        /// <summary>
        /// Reads the data as-is, without attempting to break it down into individually indexed arguments.
        /// </summary>
        Default,
        
        /// <summary>
        /// Requires: Argument which has index=0
        ///
        /// Example:
        /// 
        /// The resulting attribute definition when the compiler marks the data to be of the type 'Indexed'.
        /// A new unique structure is generated, which contains only the direct children of the primary response
        /// which has index=0, and then places them in a new plugin specification with the current response spec, or 
        /// if it doesn't exist, a new response is created with the data type 'void'.
        ///
        /// For example:
        ///
        /// <code>
        /// // The original response
        /// response multipleTemperature "Returns the Temperature of the auxiliary device inputs, if DeviceType{17..21}"{
        ///     argument temperatureCurrent[index=0 .nrOfTemperatureInputs] : int8;
        /// }
        /// </code>
        ///
        /// <code>
        /// // The new response, compiled
        /// response [IndexedEntry] multipleTemperature {
        ///     argument temperatureCurrent : int8;
        /// }
        ///
        /// // The generated plugin
        /// plugin [IndexedEntry] response multipleTemperature "Returns the Temperature of the auxiliary device inputs, if DeviceType{17..21}"{
        ///     argument temperatureCurrent[index=0 .nrOfTemperatureInputs] : void;
        /// }
        /// </code>
        /// </summary>
        Indexed = 1,

        /// <summary>
        /// Repeats the contents of the response using an array-like iterator.
        ///
        /// The resulting attribute definition when the compiler marks the data to be of the type 'Iterator'.
        /// A new unique structure is generated, which contains only the direct children of the
        /// primary response that is of the 'void' data type, and then places them in a new plugin specification with the current response spec.
        /// The current response spec then will contain data in a "container-like"
        /// structure, which contain the same arguments as the original one but without the void entries.
        ///
        /// For example:
        ///
        /// <code>
        /// // The original response
        /// response multipleTemperature "Returns the Temperature of the auxiliary device inputs, if DeviceType{17..21}"{
        ///     argument temperatureChangePerMin[index{VIRTUAL},range={0..3}] : fractional8 = "todo";
        ///     argument temperatureChangePerMin[index{VIRTUAL},range={0..3}] : fractional8 = "todo";
        /// }
        /// </code>
        ///
        /// <code>
        /// // The new response, compiled
        /// response [IterationEntry] multipleTemperature {
        ///    argument temperatureChangePerMin : void;
        /// }
        ///
        /// // The generated plugin, or entry
        /// plugin [IterationEntry] response multipleTemperature {
        ///     argument temperatureChangePerMin : fractional8 = "todo";
        ///     argument temperatureChangePerMin : fractional8 = "todo";
        /// }
        /// </code>
        /// </summary>
        Iterator = 2,
        
        /// <summary>
        /// The resulting attribute definition when the compiler marks the data to be of the type 'Dictionary'.
        /// </summary>
        Dictionary = 3,
        
        /// <summary>
        /// Used by writeback actions, doesn't do anything with the data as it doesn't have any response.
        /// </summary>
        Action = 4,
        
        /// <summary>
        /// Equal to 'Default'.
        /// </summary>
        Raw = 5,
    }
}
