/*
 * Chooses between throwing and ignoring; value 0 and the default is Throw.
 */
namespace JalveLor.Robotics
{
    public enum ExceptionBehavior
    {
        Throw,
        Ignore
    }
}
