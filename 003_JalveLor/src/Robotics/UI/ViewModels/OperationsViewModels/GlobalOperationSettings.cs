/*
 * Process-wide static settings: three flags that start true, and the operation factory, initially
 * a DefaultOperationFactory, which can be replaced at runtime.
 */
namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public static class GlobalOperationSettings
    {
        public static bool ShouldHideBeforeInitialFetch { get; set; } = true;

        public static bool UpdateIsHiddenStateAfterInitialFetch { get; set; } = true;

        public static bool ShouldSignalEditedActions { get; set; } = true;

        public static IOperationFactory OperationFactory { get; set; } = new DefaultOperationFactory();
    }
}
