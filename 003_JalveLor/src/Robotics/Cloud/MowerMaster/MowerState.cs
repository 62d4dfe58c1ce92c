/*
 * Mower states with NULL explicitly 0, which is also the enum's default value; the others follow
 * from 1, so IMOWERAPP_STATE_IN_OPERATION is 9.
 */
namespace JalveLor.Robotics.Cloud.MowerMaster;

public enum MowerState
{
    NULL = 0,
    IMOWERAPP_STATE_WAIT_FOR_SAFETYPIN,
    IMOWERAPP_STATE_RESTRICTED,
    IMOWERAPP_STATE_PAUSED,
    IMOWERAPP_STATE_ERROR,
    IMOWERAPP_STATE_STOPPED,
    IMOWERAPP_STATE_PENDING_START,
    IMOWERAPP_STATE_FATAL_ERROR,
    IMOWERAPP_STATE_OFF,
    IMOWERAPP_STATE_IN_OPERATION,
}
