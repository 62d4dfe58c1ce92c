using JalveLor.Exceptions;

namespace JalveLor.NativeAttributes;

/// <summary>
/// Thrown when data cannot be converted to or from the CBOR native attribute formats.
/// </summary>
public class JalveLorCborConversionException : JalveLorException
{
    public JalveLorCborConversionException(string msg) : base(msg)
    {
    }
}
