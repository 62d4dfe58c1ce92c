/*
 * Bundle enums: BundleState pins Undefined at 255 after values 0 to 5, and CorrectOrderBundleState
 * lists the same six stages in another order.
 */
namespace JalveLor.Bundle
{
    internal enum TestFileType
    {
        PythonMethods,
        NestedBundle
    }

    public enum BundleState
    {
        New,
        Verification,
        Released,
        Removed,
        Beta,
        InternalTest,
        Undefined = 255
    }

    public enum CorrectOrderBundleState
    {
        New,
        InternalTest,
        Verification,
        Beta,
        Released,
        Removed
    }
}
