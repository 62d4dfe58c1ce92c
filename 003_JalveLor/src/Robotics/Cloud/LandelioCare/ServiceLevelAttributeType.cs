/*
 * Four service level attribute kinds, implicitly numbered 0 to 3 in declaration order.
 */
namespace JalveLor.Robotics.Cloud.LandelioCare;

public enum ServiceLevelAttributeType
{
    ExtendedWarranty,
    ServiceContract,
    OperationalLease,
    LegacyExtendedWarranty,
}
