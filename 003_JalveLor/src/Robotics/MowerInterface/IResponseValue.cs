namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Defines a value as returned by the mower, often contains multiple representations of the same value.
///     Functions that return integral data types will often return this value type in addition to the response,
///     this is useful for scenarios where the serial communications to the fencing unit/mower have failed,
///     this is represented as ResponseValue.NaN
///     Currently the descriptive value is only initialized if it has an integral value, consumers of the object need
///     to be aware of this when processing the value.
/// </summary>
public interface IResponseValue
{
    /// <summary>
    ///     Gets the string representation of the response value, as it was recieved from the mower/fencing unit
    /// </summary>
    /// <value> String value of the response, the NaN (not a number) constant is often utilized to signal transport errors
    /// </value>
    public string Value { get; }

    /// <summary>
    ///     Gets a descriptive message that is initialized to an integers descriptive value,
    ///     only valid for integral values
    /// </summary>
    /// <value>string with the descriptive value of the response, initialized for integral type values only</value>
    public string DescriptiveValue { get; }
}
