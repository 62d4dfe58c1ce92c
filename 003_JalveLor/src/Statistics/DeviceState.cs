/*
 * Holds what was last read from a connected device: its configuration, the identifiers derived
 * from it, and a snapshot. Each read first checks that the device is connected and has a protocol,
 * then delegates to the device query. A manual reset event is cleared while a read runs and set
 * again when it ends, and WaitCompleteAsync uses it to report to a callback once no read is in
 * progress. Failed configuration reads leave both dictionaries empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud;
using NLog;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.AlleZo;

namespace JalveLor.Statistics
{
    public class DeviceState
    {
        private readonly IReadOnlyDictionary<string, string> _defaultIdentifiers;
        private readonly  IAlleZo _device;
        private readonly IDeviceQuery _deviceQuery;
        private Dictionary<string, string> _configuration;
        /// <summary>
        /// Created signaled, so a wait with no read running finishes at once; each read resets it
        /// and sets it again in a finally block.
        /// </summary>
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(true);
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private Dictionary<string, string> _identifiers;

        /// <summary>
        /// Private; instances come from Create.
        /// </summary>
        private DeviceState(IAlleZo device, IReadOnlyDictionary<string, string> defaultIdentifiers, IDeviceQuery deviceQuery)
        {
            _device = device;
            _identifiers = new Dictionary<string, string>();
            _configuration = new Dictionary<string, string>();
            _defaultIdentifiers = new Dictionary<string, string>();
            _deviceQuery = deviceQuery;
            
            // The defaults are copied into this object's own dictionary, so later changes to the
            // caller's dictionary have no effect here.
            if(defaultIdentifiers != null)
            {
                foreach((string key, string value) in defaultIdentifiers)
                {
                    ((Dictionary<string, string>)_defaultIdentifiers).Add(key, value);
                }
            }
        }

        public SnapshotModel Snapshot { get; private set; }

        public IReadOnlyDictionary<string, string> Configuration => _configuration;

        public IReadOnlyDictionary<string, string> Identifiers => _identifiers;

        /// <summary>
        /// True only when at least one configuration entry has been read.
        /// </summary>
        public bool HasConfiguration => _configuration != null && _configuration.Keys.Count > 0;

        public bool HasIdentifiers => _identifiers != null && _identifiers.Keys.Count > 0;

        public static DeviceState Create(IAlleZo device,IDeviceQuery deviceQuery, IReadOnlyDictionary<string,string> defaultIdentifiers = null)
        {
            return new DeviceState(device, defaultIdentifiers,deviceQuery);
        }

        /// <summary>
        /// Reports through the callback rather than a returned task. If the device is not ready,
        /// done(true) is called synchronously. Otherwise the query may be aborted first, and done
        /// is then called later on a thread-pool thread.
        /// </summary>
        public void WaitCompleteAsync(Action<bool> done, bool forceStop, CancellationToken cancel)
        {
            if(!AssertInit())
            {
                done(true);
                return;
            }

            if(forceStop)
            {
                _deviceQuery.Abort();
            }

            try
            {
                Task.Run(() =>
                {
                    // WaitAny returns the lowest signaled index. If the read has finished and the
                    // token is also cancelled, the result is 0, but the IsCancellationRequested
                    // check still makes the call done(false).
                    if (WaitHandle.WaitAny(new WaitHandle[] { _waitHandle, cancel.WaitHandle }) == 0 && !cancel.IsCancellationRequested)
                    {
                        done?.Invoke(true);
                    }
                    else
                    {
                        done?.Invoke(false);
                    }
                }
                );
            }
            catch(Exception)
            {
                // Reached only if scheduling the task throws; the caller is then told the wait
                // failed.
                done(false);
            }
        }

        public async Task<bool> ReadSnapshotAsync(bool writeResult, CancellationToken cancel, string writeFolder = "")
        {
            if(!AssertInit())
            {
                return false;
            }

            _waitHandle.Reset();
            try
            {
                // The query receives the defaults given at creation, not the identifiers read from
                // the configuration.
                var snapshot = await _deviceQuery.ReadSnapshotAsync(_defaultIdentifiers, cancel);
                // A null snapshot returns false and leaves the previous Snapshot in place.
                if(snapshot == null)
                {
                    return false;
                }
                Snapshot = snapshot;
                if(writeResult)
                {
                    // The result is written only on request, using writeFolder, which defaults to
                    // an empty string.
                    await DeviceSync.WriteAsync(snapshot, writeFolder);
                }
                return true;
            }
            finally
            {
                // The event is set even when the query throws; this method does not catch
                // exceptions, so they reach the caller.
                _waitHandle.Set();
            }
           
        }

        public async Task<bool> ReadConfigurationAsync(CancellationToken cancel)
        {
            if(!AssertInit())
            {
                return false;
            }

            _waitHandle.Reset();
            try
            {
                // With no query object, the configuration and identifiers keep their previous
                // values.
                var configurationTask = _deviceQuery?.ReadConfigurationAsync(cancel);
                if(configurationTask != null)
                {
                    _configuration = await configurationTask;
                    // Identifiers are derived from the configuration just read, so they are
                    // refreshed together.
                    _identifiers = _deviceQuery?.GetIdentifiers(_configuration);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
                _configuration?.Clear();
                _identifiers?.Clear();
                return false;
            }
            finally
            {
                _waitHandle.Set();
            }

            // A query may return null; replacing null with empty dictionaries keeps the properties
            // and Has checks usable.
            _identifiers = _identifiers ?? new Dictionary<string, string>();
            _configuration = _configuration ?? new Dictionary<string, string>();
            



            // An empty configuration counts as failure even when the read itself succeeded.
            return HasConfiguration;
        }

        internal IDeviceQuery  GetDeviceQuery()
        {
            return _deviceQuery;
        }

        /// <summary>
        /// The checks run in order, so a null device is reported before the connection state is
        /// read.
        /// </summary>
        private bool AssertInit()
        {
            if(_device == null)
            {
                _logger.Error("DeviceState failed to AssertInit(), _device was null");
                return false;
            }
            if(_device.ConnectionStatus != AlleZoConnectionStatus.Connected)
            {
                _logger.Error("DeviceState failed to AssertInit(), _device not connected");
                return false;
            }
            if(_device.Protocol == null)
            {
                _logger.Error("DeviceState failed to AssertInit(), _device.Protocol was null");
                return false;
            }
            return true;
        }
    }
}
