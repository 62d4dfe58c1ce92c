namespace JalveLor.Robotics
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using AlleZo;
    using Cloud.Authentication;
    using Cloud.Devices;

    /// <summary>
    /// Looks device access keys up in, and stores them to, the cloud device management for the
    /// signed-in user.
    /// </summary>
    public class AccessKeyLookup : IAccessKeyStorage
    {
        private readonly UserProfile _user;

        public AccessKeyLookup(UserProfile user)
        {
            _user = user;
        }

        public Task<bool> SetAccessKeyAsync(IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, string value, CancellationToken cancel)
        {
            return DeviceManagement.SetAccessKeyAsync(_user, fingerprint, key, value, cancel);
        }

        public Task<string> GetAccessKeyAsync(IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, CancellationToken cancel)
        {
            return DeviceManagement.GetAccessKeyAsync(_user, fingerprint, key, cancel);
        }

        /// <summary>
        /// A lookup needs the device management service set up and a signed-in, unexpired user;
        /// the service decides whether the user may read the key.
        /// </summary>
        public bool CanLookup(DeviceAccessKey type)
        {
            return type != DeviceAccessKey.None && DeviceManagement.IsInitialized && !UserProfile.IsNullOrExpired(_user);
        }
    }
}
