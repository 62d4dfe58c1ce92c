/*
 * Service level states, numbered from Pending at 0 to Expired at 5.
 */
namespace JalveLor.Robotics.Cloud.LandelioCare;

public enum ServiceLevelStatus
{
    Pending,
    Active,
    OnHold,
    Cancelled,
    NeverActivated,
    Expired,
}
