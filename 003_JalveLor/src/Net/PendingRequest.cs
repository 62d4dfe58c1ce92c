/*
 * Tracks one outstanding remote request until it is settled. A waiting thread blocks in WaitOne on
 * a manual-reset event while another thread calls Accept or Reject once. Either call stores the
 * result or error, releases the event and runs the optional completion callback with the request.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace JalveLor.Net
{
    public class PendingRequest
    {
        private readonly Action<PendingRequest> _done;
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private readonly DateTime _timestamp;
        private JToken _result;
        private RemoteException _error;
        private bool _accepted;
        private bool _rejected;


        public PendingRequest(string id, JToken argument, Action<PendingRequest> done = null)
        {
            Id = id;
            Argument = argument;
            _done = done;
            // Timestamp is the local creation time, taken from DateTime.Now.
            _timestamp = DateTime.Now;
        }

        public RemoteException Error
        {
            get { return _error; }
        }

        public JToken Result
        {
            get { return _result; }
        }

        public bool Accepted => _accepted;

        public bool Rejected => _rejected;

        public DateTime Timestamp => _timestamp;

        public string Id { get; }

        public JToken Argument { get; }

        public void Accept(JToken response)
        {
            // A request settles only once; a second Accept or Reject throws, even when it is the
            // other method.
            if (_accepted || _rejected)
            {
                throw new InvalidOperationException("The request has already been accepted or rejected.");
            }

            _accepted = true;
            _result = response;
            // The event is set before the callback runs, so a waiter is released even if the
            // callback throws.
            _waitHandle.Set();
            _done?.Invoke(this);
        }

        public void Reject(RemoteException error)
        {
            if (_accepted || _rejected)
            {
                throw new InvalidOperationException("The request has already been accepted or rejected.");
            }

            _rejected = true;
            _error = error;
            _waitHandle.Set();
            _done?.Invoke(this);
        }

        /// <summary>
        /// The event is never reset, so later calls return at once with the same result or rethrow
        /// the same error.
        /// </summary>
        public JToken WaitOne(int timeoutMs)
        {
            if (!_waitHandle.WaitOne(timeoutMs))
            {
                throw new TimeoutException($"No response for request {Id} was received within {timeoutMs} milliseconds.");
            }

            // A Reject with a null error falls through to here and returns the null result.
            if (_error != null)
            {
                throw _error;
            }

            return _result;
        }
    }
}
