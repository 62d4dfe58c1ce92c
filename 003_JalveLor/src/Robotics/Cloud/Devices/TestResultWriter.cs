/*
 * Turns a JSON body into a statistics container and sends it to the device management service
 * under the current user's credentials. Parse builds the container, and SendAsync then expects
 * that same container type.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Threading.Tasks;
using System.Threading;

using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Statistics;

namespace JalveLor.Robotics.Cloud.Devices
{
    internal class TestResultWriter : IEntryWriter
    {
        private IUserCredentialsProvider _userCredentialsProvider;
        private IDeviceManagementService _deviceManagementService;

        public TestResultWriter(IUserCredentialsProvider userCredentialsProvider, IDeviceManagementService deviceManagementService)
        {
            _userCredentialsProvider = userCredentialsProvider;
            _deviceManagementService = deviceManagementService;

            Type = typeof(Statistics.Statistics);
        }

        public Type Type { get; }

        public IResourceContainer Parse(string body)
        {
            // Ordinal substring check done before full JSON parsing: a body without the exact text
            // "tests": gives null, and nothing is built.
            if (body.IndexOf("\"tests\":", StringComparison.Ordinal) < 0)
            {
                return null;
            }

            var json = JObject.Parse(body);
            var container = new Statistics.Statistics(string.Empty, null, "testsuit", null, null);
            container.Parse(json);

            return container;
        }

        public async Task SendAsync(IResourceContainer container, CancellationToken cancel)
        {
            // Credentials are fetched on every send; a null result stops the send with an
            // exception.
            var user = await _userCredentialsProvider.GetUserCredentialsAsync();
            if (user == null)
            {
                throw new InvalidOperationException("User credentials are not available.");
            }
            // The cast throws InvalidCastException if the container is not a Statistics instance.
            await _deviceManagementService.SendRecordAsync(user, (Statistics.Statistics)container, cancel);
        }
    }
}
