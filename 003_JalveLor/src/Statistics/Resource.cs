/*
 * Buffers text for one file and writes it on a background task. Each Write puts the string on a
 * concurrent queue and signals the worker, and the first Write starts that worker. The worker
 * encodes queued strings as UTF-8 into the file stream until closing begins. Close may wait up to
 * a timeout for the queue to drain, then stops the worker and flushes and closes the stream.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json;
using JalveLor.Robotics.Cloud.Devices;

namespace JalveLor.Statistics
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Resource : ResourceAttachment
    {
        private readonly ConcurrentQueue<string> _pendingWrites = new ConcurrentQueue<string>();
        /// <summary>
        /// Auto-reset, so each Set wakes the worker for exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _waitForWrite = new AutoResetEvent(false);
        private readonly CancellationTokenSource _close = new CancellationTokenSource();
        /// <summary>
        /// Cleared while data is queued or being written, and set after the worker empties a batch;
        /// Close waits on it.
        /// </summary>
        private readonly ManualResetEvent _waitForWriteComplete = new ManualResetEvent(false);
        private bool _closeRequested;
        private bool _hasBegun;
        private Stream _destStream;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private bool _isClosing;

        public Resource(string name, string filename, bool deleteOnSuccess) : base(name, filename)
        {
            DeleteOnSuccess = deleteOnSuccess;
            // OpenOrCreate does not truncate an existing file, and writing starts at its
            // beginning.
            _destStream = File.Open(filename, FileMode.OpenOrCreate);
        }

        public bool DeleteOnSuccess { get; private set; }
        public bool IsClosed { get; private set; }

        public void WriteLine(string value)
        {
            Write(value + Environment.NewLine);
        }

        public void Write(string value)
        {
            // Null or empty strings are ignored, and do not start the worker either.
            if(string.IsNullOrEmpty(value))
            {
                return;
            }

            // Once Close has begun, any further write throws.
            if(IsClosed || _isClosing)
            {
                throw new InvalidOperationException("Can not write to the resource since its closed.");
            }

            if(!_hasBegun)
            {
                BeginWrite();
            }

            // Cleared before the enqueue, so a Close arriving now sees the write as pending.
            _waitForWriteComplete.Reset();
            _pendingWrites.Enqueue(value);
            _waitForWrite.Set();
        }

        /// <summary>
        /// A second call returns at once. The wait happens only when the queue is not empty; on
        /// timeout the token is cancelled and an error is logged, and closing continues anyway.
        /// </summary>
        public void Close(int millisecondsTimeout)
        {
            if(_closeRequested)
            {
                return;
            }
            _closeRequested = true;
            if(_pendingWrites.Count > 0)
            {
                if(!_waitForWriteComplete.WaitOne(millisecondsTimeout))
                {
                    if(!_close.IsCancellationRequested)
                    {
                        _close.Cancel();
                        _log?.Error("Resource "+this.Name+" close was closed by force.");

                    }
                }
            }

            // Setting the flag and then waking the worker lets its loop exit instead of blocking
            // on the next wait.
            _isClosing = true;
            _waitForWrite.Set();
            try
            {
                _destStream.Flush();
                _destStream.Close();
            }
            catch(Exception e)
            {
                _log?.Error(e);
            }

            // Marked closed even if flushing or closing the stream failed.
            IsClosed = true;
        }

        public override string ToString()
        {
            return Name;
        }

        private void BeginWrite()
        {
            _hasBegun = true;
            try
            {
                Task.Run(() =>
                {
                    // Queued items are drained without waiting; the worker blocks on the signal
                    // only when the queue is empty.
                    while(!_isClosing && (_pendingWrites.Count > 0 || _waitForWrite.WaitOne()))
                    {
                        _waitForWriteComplete.Reset();
                        while(_pendingWrites.TryDequeue(out string output))
                        {
                            byte[] buffer = Encoding.UTF8.GetBytes(output);
                            try
                            {
                                // A failed write is logged and that string is dropped; the
                                // remaining items are still written.
                                _destStream.Write(buffer, 0, buffer.Length);
                            }
                            catch(Exception e)
                            {
                                _log?.Error(e);
                            }
                        }
                        _waitForWriteComplete.Set();
                    }

                }, _close.Token);
            }
            catch(TaskCanceledException)
            {
                        
            }
            catch(Exception e)
            {
                _log?.Error(e);
            }
        }
    }
}
