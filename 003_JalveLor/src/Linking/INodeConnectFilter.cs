/*
 * Predicate over discovered NodeDescriptor values, plus a separate stop condition, ShouldExit.
 */
namespace JalveLor.Linking
{
    public interface INodeConnectFilter
    {
        bool Matches(NodeDescriptor nodeDescriptor);
        bool ShouldExit();
    }
}
