/*
 * Publication kinds with Unknown as 0, so an unset value reads as Unknown.
 */
namespace JalveLor.Robotics.Cloud
{
    public enum PublicationType
    {
        Unknown,
        OperatorsManual,
        SpareParts,
        QuickGuide,
        TechnicalManual,
        ServiceBulletin,
        ServiceManagerBulletin,
        ServicePlan,
        WorkManual,
        AssemblyInstruction
    }
}
