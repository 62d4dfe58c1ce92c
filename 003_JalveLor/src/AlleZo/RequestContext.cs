using System;
using System.Threading;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// One outstanding request: the element sent, the response once it arrives and the event its
    /// waiter blocks on. Cancelling the token wakes the waiter; disposing hands the context to
    /// onDispose so the owner can forget it.
    /// </summary>
    public class RequestContext : IDisposable
    {
        private readonly Action<RequestContext> _onDispose;
        private readonly CancellationTokenRegistration _cancelRegistration;
        private bool _disposed;

        public RequestContext(RalretraElement request, Action<RequestContext> onDispose, CancellationToken cancellationToken)
        {
            Request = request;
            _onDispose = onDispose;
            _cancelRegistration = cancellationToken.Register(() =>
            {
                if (!AutoResetEvent.SafeWaitHandle.IsClosed)
                {
                    AutoResetEvent.Set();
                }
            });
        }

        public RalretraElement Request { get; }

        public RalretraElement Response { get; private set; }

        public AutoResetEvent AutoResetEvent { get; } = new AutoResetEvent(false);

        public bool ResponseReceived { get; private set; }

        public void SetResponse(RalretraElement response)
        {
            Response = response;
            ResponseReceived = true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _cancelRegistration.Dispose();
            _onDispose?.Invoke(this);
            AutoResetEvent.Dispose();
        }
    }
}
