/*
 * Mower activities with NULL fixed at 0, so the default value is NULL; the rest count up from 1,
 * ending with IMOWERAPP_ACTIVITY_PARKED at 7.
 */
namespace JalveLor.Robotics.Cloud.MowerMaster;

public enum MowerActivity
{
    NULL = 0,
    IMOWERAPP_ACTIVITY_GOING_HOME,
    IMOWERAPP_ACTIVITY_STOPPED_IN_GARDEN,
    IMOWERAPP_ACTIVITY_CHARGING,
    IMOWERAPP_ACTIVITY_MOWING,
    IMOWERAPP_ACTIVITY_NONE,
    IMOWERAPP_ACTIVITY_GOING_OUT,
    IMOWERAPP_ACTIVITY_PARKED
}
