/*
 * Filter holding a family-or-tag string and a command string, both settable.
 */
namespace JalveLor.NativeAttributes.Filters
{
    public interface INativeAttributeFilter
    {
        string FamilyOrTag { get; set; }

        string Cmd { get; set; }
    }
}
