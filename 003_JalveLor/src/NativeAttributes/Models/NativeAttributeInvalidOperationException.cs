/*
 * Exception for invalid operations on a native attribute. Message is the text passed in, because
 * GenerateMessage returns it unchanged and does not read the attribute.
 */
using JalveLor.Exceptions;

namespace JalveLor.NativeAttributes.Models;

public class NativeAttributeInvalidOperationException : JalveLorInvalidOperationException
{
    public NativeAttributeInvalidOperationException(string msg, NativeAttribute nativeAttribute) : base(msg)
    {
        Message = GenerateMessage(msg, nativeAttribute);
    }

    public override string Message { get; }

    private string GenerateMessage(string msg, NativeAttribute nativeAttribute)
    {
        return msg;
    }
}
