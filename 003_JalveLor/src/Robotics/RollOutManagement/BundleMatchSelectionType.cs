/*
 * Selection kinds: Explicit is 0, the default, and Branch is 1.
 */
namespace JalveLor.Robotics.RollOutManagement
{
    public enum BundleMatchSelectionType
    {
        Explicit,
        Branch
    }
}
