/*
 * Keeps one process-wide SynchronizationContext for running UI work synchronously. Set accepts
 * only the first non-null context and ignores later ones. Send blocks until the callback has run
 * on that context, so Set must run before Send unless RunningUnitTest is true.
 */
namespace JalveLor.Robotics.UI
{
    using System.Threading;
    using JalveLor.Exceptions;

    public static class JalveLorSynchronizationContext
    {
        internal static SynchronizationContext Context { get; private set; }
        internal static bool RunningUnitTest { get; set; }

        public static void Set(SynchronizationContext context)
        {
            if (context == null)
            {
                throw new JalveLorArgumentException("context was null", nameof(context));
            }

            if (Context != null)
            {
                return;
            }

            Context = context;
        }

        internal static void Send(SendOrPostCallback callback)
        {
            if (RunningUnitTest)
            {
                // In unit tests the callback runs inline on the caller's thread, so no context is
                // needed.
                callback(null);
                return;
            }

            Context.Send(callback, null);
        }
    }
}
