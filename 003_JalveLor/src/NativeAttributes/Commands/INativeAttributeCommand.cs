/*
 * Commands render themselves as strings, a current one and a next one; the set variant adds a
 * settable EndOfData flag.
 */
using System.Reflection.Metadata;

namespace JalveLor.NativeAttributes.Commands
{
    public interface INativeAttributesCommand
    {
        bool IsValidCmd { get; }

        string GetCommandAsString();
        
        string GetNextCommandAsString();
    }

    public interface INativeAttributesSetCommand : INativeAttributesCommand
    {
        bool EndOfData { get; set; }
    }
}
