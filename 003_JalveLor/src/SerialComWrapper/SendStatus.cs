/*
 * Send outcomes; None is 0, the default, and Ok is 1.
 */
namespace JalveLor.SerialComWrapper
{
    public enum SendStatus
    {
        None,

        Ok,

        Timeout,

        IOException,

        AnyException,

        ObjectDisposedException
    }
}
