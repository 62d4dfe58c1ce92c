/*
 * Service request kinds; PreDeliveryInspection (2) and PDI (5) are separate values.
 */
namespace JalveLor.Robotics.Cloud.LandelioCare;

public enum ServiceRecordRequestType
{
    Installation,
    Investigation,
    PreDeliveryInspection,
    Refurbishment,
    Maintenance,
    PDI,
    Repair,
    Other
}
