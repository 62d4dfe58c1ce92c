/*
 * Entry writer for snapshot records: Parse turns a JSON body into a SnapshotModel, and SendAsync
 * posts it with the current user's credentials through the device management service.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Statistics;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Uploads snapshot data from client to cloud.
    /// </summary>
    class SnapshotWriter : IEntryWriter
    {
        private IUserCredentialsProvider _userCredentialsProvider;
        private IDeviceManagementService _deviceManagementService;

        public SnapshotWriter(IUserCredentialsProvider userCredentialsProvider, IDeviceManagementService deviceManagementService)
        {
            _userCredentialsProvider = userCredentialsProvider;
            _deviceManagementService = deviceManagementService;
            Type = typeof(SnapshotModel);
        }

        public Type Type { get; }

        public IResourceContainer Parse(string body)
        {
            return JsonConvert.DeserializeObject<SnapshotModel>(body);
        }

        /// <summary>
        /// Credentials are fetched on every send; when none are available, the
        /// InvalidOperationException makes DeviceSyncService keep the file for a later scan. The
        /// cast assumes the container came from this writer's Parse.
        /// </summary>
        public async Task SendAsync(IResourceContainer container, System.Threading.CancellationToken cancel)
        {
            var credentials = await _userCredentialsProvider.GetUserCredentialsAsync();

            if (credentials == null)
            {
                throw new InvalidOperationException("User credentials are not available.");
            }

            // Do network request
            await _deviceManagementService.SendSnapshotAsync(credentials, (SnapshotModel)container, cancel);
        }
    }
}
