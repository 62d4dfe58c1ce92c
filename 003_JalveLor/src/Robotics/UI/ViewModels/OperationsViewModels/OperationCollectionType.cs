/*
 * Collection kinds 0–4; Unknown is 0, so it's the default.
 */
namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public enum OperationCollectionType
    {
        Unknown,
        GenericAttributes,
        GenericActions,
        Enum,
        Range
    }
}
