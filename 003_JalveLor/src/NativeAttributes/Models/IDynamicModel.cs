/*
 * Models expose a dynamic view; verbose is false unless requested.
 */
namespace JalveLor.NativeAttributes.Models
{
    public interface IDynamicModel
    {
        public object AsDynamic(bool verbose = false);
    }
}
