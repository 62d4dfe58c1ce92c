/*
 * Collects a device test result. It extends TestResult with the device's fingerprint, state, parts
 * and snapshot, and owns a ResourceContainer for files written during the run. QueryDevice reads
 * parts, then the configuration, then a snapshot when the query supports one, each under one
 * timeout linked with the caller's token. WaitForPendingWritesAsync closes every resource at the
 * end and deletes those marked for deletion when the result passed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Cpms;
using JalveLor.Interfaces;
using JalveLor.Robotics.Cloud.Devices;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Format;
using JalveLor.AlleZo;
using JalveLor.Bundle;
using System.IO.Compression;
using JalveLor.TestSuite;
using JalveLor.FileSystem;

namespace JalveLor.Statistics
{
    /// <summary>
    /// With opt-in serialization, only members marked for JSON are serialized; none of the members
    /// declared here carry such a mark.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Statistics : JalveLor.Robotics.Cloud.Devices.TestResult, IStatistics, IResourceContainer
    {
        private readonly DeviceState _device;
        private readonly IDeviceQuery _deviceQuery;
        private readonly ResourceContainer _resources;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public Statistics(string id,string outputFolder = null, string defaultResourceGroup = "testsuit", DeviceState device = null, IReadOnlyDictionary<string,string> defaultFingerprint = null)
        : base(defaultFingerprint)
        {
            // A blank group falls back to "testsuite"; any other value, including the parameter's
            // own default, is used as given.
            _resources =  new ResourceContainer(id, string.IsNullOrWhiteSpace(defaultResourceGroup)?  "testsuite" : defaultResourceGroup,outputFolder);
            _device = device;
            Id = id;
            // Null when no device is given; every path that uses it first checks _device.
            _deviceQuery = device?.GetDeviceQuery();
        }

        /// <summary>
        /// Hides the base property while passing reads and writes straight through to it.
        /// </summary>
        public new string SnapshotRef { set => base.SnapshotRef = value; get => base.SnapshotRef; }

        /// <summary>
        /// The explicit interface setter lets IStatistics callers set Snapshot even though the
        /// public setter is private.
        /// </summary>
        SnapshotModel IStatistics.Snapshot { set => Snapshot = value; get => Snapshot; }

        public SnapshotModel Snapshot { get; private set; }

        /// <summary>
        /// Each resource is closed with up to 30 seconds to drain, so a group of three slow
        /// resources can take up to 90 seconds. When the result Passed, resources flagged
        /// DeleteOnSuccess also lose their file, index entry and list entry. A failure on one
        /// resource is logged and the rest are still handled.
        /// </summary>
        public async Task WaitForPendingWritesAsync(CancellationToken cancel)
        {
            try
            {
                await Task.Run(() =>
                {
                    foreach(var resourceGroup in _resources.ResourceGroups)
                    {
                        var resourcesToRemove = new List<Resource>();
                        foreach(var resource in resourceGroup.Value)
                        {
                            try
                            {
                                if(Passed && resource.DeleteOnSuccess)
                                {
                                    resource.Close(30000);
                                    File.Delete(resource.Uri);
                                    // The index is keyed by resource name, which matches how
                                    // GetResource records each entry.
                                    _resources.ResourceIndex[resourceGroup.Key].Remove(resource.Name);
                                    resourcesToRemove.Add(resource);
                                }
                                else
                                {
                                    resource.Close(30000);
                                }
                            }
                            catch(Exception e)
                            {
                                _logger.Error(e);
                            }
                        }
                        // Removal waits until after the loop because changing a list while
                        // enumerating it throws.
                        foreach(var removeResource in resourcesToRemove)
                        {
                            resourceGroup.Value.Remove(removeResource);
                        }
                    }
                }, cancel);
            }
            catch(TaskCanceledException)
            {
                
            }
        }

        /// <summary>
        /// Blocks until the device read finishes or the timeout or caller token cancels. It then
        /// copies every identifier into the fingerprint and every configuration entry into state.
        /// Cancellation and errors are logged and return false.
        /// </summary>
        public bool ReadConfiguration(CancellationToken cancellationToken, int timeout = 30000)
        {
            if(_device == null)
            {
                return false;
            }

            // The timeout counts from this line, in milliseconds.
            CancellationTokenSource timeoutSource = new CancellationTokenSource(timeout);
            CancellationTokenSource joinedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
            try
            {
                Task<bool> task = _device.ReadConfigurationAsync(joinedCancelSource.Token);
                task.Wait(joinedCancelSource.Token);
                foreach(var (key, value) in _device.Identifiers)
                {
                    AddOrUpdateFingerprint(key, value);
                }
                foreach(var (key, value) in _device.Configuration)
                {
                    SetState(key, value);
                }
                // True only when the device read a non-empty configuration; the entries were
                // copied either way.
                return task.Result;
            }
            catch(Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }
        
        
        public bool ReadConfiguration(int timeout = 30000)
        {
            return ReadConfiguration(CancellationToken.None, timeout);
        }

        public bool QueryDevice(bool writeResult = false, int timeoutMs = 30000)
        {
            return QueryDevice(CancellationToken.None, writeResult, timeoutMs);
        }

        public bool QueryDevice(
            CancellationToken cancellationToken,
            bool writeResult = false,
            int timeoutMs = 30000)
        {
            // Blocks the calling thread until the async query finishes.
            return QueryDeviceAsync(cancellationToken, writeResult, timeoutMs).GetAwaiter().GetResult();
        }

        private async Task<bool> QueryDeviceAsync(CancellationToken cancellationToken, bool writeResult, int timeoutMs)
        {
            _logger.Info("Starting QueryDeviceAsync");
            if(_device == null)
            {
                _logger.Error("_device was null");
                return false;
            }

            CancellationTokenSource timeoutSource = new CancellationTokenSource(timeoutMs);
            CancellationTokenSource joinedCancelSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken);
            
            try
            {
                // A null parts result is logged but does not stop the query.
                var parts = await _deviceQuery.ReadPartsAsync(joinedCancelSource.Token);
                if(parts != null)
                {
                    foreach(var part in parts)
                    {
                        AddPart(part);
                    }
                }
                else
                {
                    _logger.Error("QueryDeviceAsync failed to read parts");
                }
                    
                // The nested call gets the outer token and starts its own timer, so whichever ends
                // first applies: with 30000 ms and parts taking 10 s, the configuration read has
                // about 20 s left.
                if (!ReadConfiguration(joinedCancelSource.Token, timeoutMs))
                {
                    _logger.Error("QueryDeviceAsync Failed to read configuration.");
                    return false;
                }
                // Without snapshot support the query still succeeds once the configuration has
                // been read.
                if(_deviceQuery.SupportsSnapshot)
                {
                    _logger.Trace("Reading snapshot");
                    bool result = await _device.ReadSnapshotAsync(writeResult, joinedCancelSource.Token);
                    if (!result)
                    {
                        _logger.Error("QueryDeviceAsync Failed to read snapshot.");
                        return false;
                    }
                    // SnapshotRef and Snapshot are set only after a successful read, so a failed
                    // read leaves both unchanged.
                    SnapshotRef = _device.Snapshot.Id;
                    Snapshot = _device.Snapshot;
                }
                else
                {
                    _logger.Trace("Skipping ReadSnapshot because "+_deviceQuery.GetType().Name+" does not support it");
                }
                return true;
            }
            catch(TaskCanceledException)
            {
                _logger.Info("QueryDeviceAsync was cancelled");
                return false;
            }
            catch(Exception e)
            {
                _logger.Error("QueryDeviceAsync failing due to an exception");
                _logger.Error(e);
                return false;
            }
        }

        public void AddProductItem(string key, string value)
        {
            // Product items go into the same state dictionary as configuration entries, so equal
            // keys replace each other.
            SetState(key, value);
        }

        /// <summary>
        /// Passes only if both required keys exist in _state and neither equals "0"; for example, a
        /// serial number of "0" fails.
        /// </summary>
        public bool ValidateStatistics()
        {
           
            List<string> ids = new List<string>();
            ids.Add("mowerdevicetype");
            ids.Add("serialnumber");
            bool result = true;
            foreach(string id in ids)
            {
                if (_state.ContainsKey(id))
                {
                    if (_state[id] == "0")
                    {
                        result = false;
                        break;
                    }
                }
                else
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        public Resource GetResource(string name, bool deleteOnSuccess = false, string group = null, string extension = "bin")
        {
            return _resources.GetResource(name, deleteOnSuccess, group, extension);
        }

        public void OverrideResources(IReadOnlyDictionary<string, Dictionary<string, string>> resources)
        {
            LoadResources(resources);
        }

        public void SetResourceUri(string group, string name, Uri uri)
        {
            _resources.SetResourceUri(group, name, uri);
            
        }

        /// <summary>
        /// The container's own index is used when it has any group; otherwise the base class's
        /// resources are returned.
        /// </summary>
        protected override IReadOnlyDictionary<string,Dictionary<string,string>> GetResources()
        {
            if(_resources?.Resources.Count > 0)
            {
                return _resources.Resources;
            }
            return base.GetResources();
        }
    }
}
