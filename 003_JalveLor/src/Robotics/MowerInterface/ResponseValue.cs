using System;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Contains information about a response from the mower to a single command.
    /// </summary>
    public class ResponseValue : IResponseValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseValue" /> class.
        /// </summary>
        /// <param name="ralretraArgument"></param>
        public ResponseValue(RalretraArgument ralretraArgument)
        {
            // The string, descriptive and typed forms are all taken from the same parsed argument.
            Value = ralretraArgument.ValueAsString;
            DescriptiveValue = ralretraArgument.DescriptiveValue;
            // ReSharper disable once ConvertToAutoProperty
            TypedValue = ralretraArgument.ValueAsObject;
        }
        
        /// <summary>
        /// Marked as an error, so any use fails to compile; TypedValue stays null on this path.
        /// </summary>
        [Obsolete("Use constructor with RalretraArgument instead", true)]
        public ResponseValue(string value, string descriptiveValue)
        {
            Value = value;
            DescriptiveValue = descriptiveValue;
        }

        /// <summary>
        /// Gets or sets the value in a format that has been converted from a primitive to a type i.e. int becomes <see cref="DateTime"/>.
        /// </summary>
        public object TypedValue { get; private set; }

        /// <inheritdoc />
        public string Value { get; internal set; }

        /// <inheritdoc />
        public string DescriptiveValue { get; internal set; }

        internal static ResponseValue GetUnitTestValue(string value, string description = null)
        {
            // Builds a value from an empty argument and then overrides the strings; the
            // description defaults to the value.
            return new ResponseValue(new RalretraArgument()) { Value = value, DescriptiveValue = description ?? value };
        }

        internal static ResponseValue GetUnitTestTypedValue(object typedValue)
        {
            // The string forms come from ToString on the typed value, so a null typed value throws
            // here.
            return new ResponseValue(new RalretraArgument()) { TypedValue = typedValue, Value = typedValue.ToString(), DescriptiveValue = typedValue.ToString() };
        }
    }
}
