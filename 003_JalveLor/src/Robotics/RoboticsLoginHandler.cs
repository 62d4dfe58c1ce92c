/*
 * Logs a mower connection into Service or AdvancedService access by choosing access keys and
 * passing them to the mower's ISecurity.Login. Init must run first to capture the security, mower
 * info, user and a key lookup built for that user; without them, LoginAsync refuses and returns
 * false. Service logins send a fixed pin as the global key. Advanced logins on G4 mowers skip key
 * lookup. Other mowers use a configured key, a cached global key, or keys fetched by serial number
 * and parsed as hexadecimal. Failures are logged and returned as false, and OnLoginFailed is
 * raised only when neither key can be found.
 */
namespace JalveLor.Robotics
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Cloud.Authentication;
    using Linking;
    using MowerInterface;
    using MowerInterface.Enumerations;
    using MowerInterface.G4;
    using Newtonsoft.Json;
    using NLog;
    using JalveLor.AlleZo;

    public class RoboticsLoginHandler : ILoginHandler
    {
        /// <summary>
        /// Sent as the global key, with a zero primary key, by every Service login that is not a G4
        /// node login.
        /// </summary>
        private const uint ServicePin = 1985299507;
        /// <summary>
        /// Zero marks a key as absent: the lookup paths leave it in place when storage cannot
        /// resolve a key or parsing fails.
        /// </summary>
        private const uint InvalidAccessKey = 0;
        /// <summary>
        /// A value above zero overrides the cached global key in both advanced paths and stops them
        /// from looking up a global key.
        /// </summary>
        private readonly uint _g3LoginAdvancedKey;

        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private IAccessKeyStorage _keyStorage;

        /// <summary>
        /// The last global key parsed from a successful lookup, reused by later advanced logins; it
        /// stays zero until a lookup succeeds and is never cleared.
        /// </summary>
        private uint _globalAccessKeyCache;
        private ISecurity _security;
        private IMowerInfo _mowerInfo;
        private UserProfile _user;
        /// <summary>
        /// True for MowerG4 instances, and always true after the second Init overload; it selects
        /// the path where advanced login needs no looked-up keys.
        /// </summary>
        private bool _isMowerG4;

        public RoboticsLoginHandler(uint g3LoginAdvancedKey = 0)
        {
            _g3LoginAdvancedKey = g3LoginAdvancedKey;
        }

        /// <summary>
        /// Invoked with a readable reason only when an advanced login finds neither key; other
        /// failures just return false.
        /// </summary>
        public Action<string> OnLoginFailed { get; set; }

        /// <summary>
        /// A null mower leaves any earlier state in place; if there is none, LoginAsync's null
        /// check makes later logins return false.
        /// </summary>
        public void Init(IMower mower, UserProfile user = null)
        {
            if (mower == null)
            {
                _log.Warn("Tried to call RoboticsLoginHandler.Init with mower=null");
                return;
            }

            _mowerInfo = mower.MowerInfo;
            _security = mower.Security;
            _user = user;
            _isMowerG4 = mower is MowerG4;
            // A new lookup is built on every Init for the given user, which may be null;
            // CanResolveAccessKey asks it whether each key type may be fetched.
            _keyStorage = new AccessKeyLookup(_user);
        }

        /// <summary>
        /// Unlike the mower overload, this does not check its arguments for null and always treats
        /// the target as G4.
        /// </summary>
        public void Init(ISecurity security, IMowerInfo mowerInfo, UserProfile user)
        {
            _mowerInfo = mowerInfo;
            _security = security;
            _user = user;
            _isMowerG4 = true;
            _keyStorage = new AccessKeyLookup(_user);
        }

        /// <summary>
        /// Blocks the calling thread until the async login completes.
        /// </summary>
        public virtual bool LoginAdvanced()
        {
            _log.Trace("LoginAdvanced");
            return LoginAdvancedAsync().GetAwaiter().GetResult();
        }

        public virtual async Task<bool> LoginAdvancedAsync()
        {
            var primaryAccessKey = InvalidAccessKey;

            // Example: with a configured key of 5 and a cache of 9, 5 is used; with no configured
            // key the cache is used, which is zero before any lookup succeeds.
            var globalAccessKey = _g3LoginAdvancedKey > 0 ? _g3LoginAdvancedKey : _globalAccessKeyCache;

            // A known global key or a G4 mower goes straight to login with a zero primary key,
            // skipping both lookups.
            if (globalAccessKey != 0 || _isMowerG4)
            {
                return await LoginAsync(MowerAccessLevel.AdvancedService, primaryAccessKey, globalAccessKey);
            }

            try
            {
                if (CanResolveAccessKey(Cloud.Devices.DeviceAccessKey.Primary))
                {
                    // Base-16 conversion throws on non-hex text or on more than eight hex digits;
                    // the catch below then leaves the primary key at zero.
                    primaryAccessKey = Convert.ToUInt32(await ResolveAccessKey(Cloud.Devices.DeviceAccessKey.Primary), 16); // Primary key is supposed to be hexadecimal
                }
                else
                {
                    _log.Warn("Could not resolve primary access key");
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to lookup primary access key");
                _log.Error(e);
            }
            try
            {
                // This runs even if the primary lookup failed, because each try block stands
                // alone.
                if (CanResolveAccessKey(Cloud.Devices.DeviceAccessKey.Global))
                {
                    var accessKey = await ResolveAccessKey(Cloud.Devices.DeviceAccessKey.Global);
                    globalAccessKey = Convert.ToUInt32(accessKey, 16); // Global key is supposed to be hexadecimal
                    // Caching makes the next call take the shortcut above without another lookup.
                    _globalAccessKeyCache = globalAccessKey;
                }
                else
                {
                    _log.Error("Current user does not have permission to resolve the global access key.");
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to lookup global access key");
                _log.Error(e);
            }

            // One valid key is enough; the missing one is sent as zero.
            if (primaryAccessKey == InvalidAccessKey && globalAccessKey == InvalidAccessKey)
            {
                _log.Error("Could not resolve neither primary access key nor global access key");
                FireLoginFailed("Login failed: could not resolve neither primary access key nor global access key");
                return false;
            }

            return await LoginAsync(MowerAccessLevel.AdvancedService, primaryAccessKey, globalAccessKey);
        }

        /// <returns>
        /// Only a best effort at this level. No error messages will be thrown at the calling side. The caller needs to ascertain
        /// that the login succeeded.
        /// </returns>
        public virtual bool LoginServiceOnNode(Linking.INode node)
        {
            try
            {
                // The linking node is rebuilt as a mower node with the same type, name and id, so
                // the login targets that node.
                IMowerNode mowerNode = new MowerNode(node.Type, node.Name)
                { Id = node.Id };

                if (_isMowerG4)
                {
                    // The G4 path sends both keys as zero, with only the user, level and node.
                    return _security.Login(_user, MowerAccessLevel.Service, 0, 0, mowerNode).GetAwaiter().GetResult();
                }

                // Without G4, this is the same pin login as LoginService and does not pass the
                // node.
                return LoginAsync(MowerAccessLevel.Service, 0, ServicePin).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        /// <returns>
        /// Only a best effort at this level. No error messages will be thrown at the calling side. The caller needs to ascertain
        /// that the login succeeded.
        /// </returns>
        public virtual bool LoginAdvancedOnNode(Linking.INode node)
        {
            try
            {
                IMowerNode mowerNode = new MowerNode(node.Type, node.Name)
                { Id = node.Id };

                if (_isMowerG4)
                {
                    // Exceptions surfacing through Result are caught below like the others, giving
                    // false.
                    return _security.Login(_user, MowerAccessLevel.AdvancedService, 0, 0, mowerNode).Result;
                }

                // Same key precedence as LoginAdvancedAsync, except that the primary key is always
                // looked up here, and the global key only when no configured or cached key exists.
                var globalAccessKey = _g3LoginAdvancedKey > 0 ? _g3LoginAdvancedKey : _globalAccessKeyCache;
                var primaryAccessKey = TryResolvePrimaryAccessKey();
                if (globalAccessKey == InvalidAccessKey)
                {
                    globalAccessKey = TryResolveGlobalAccessKey();
                }
                if (primaryAccessKey == InvalidAccessKey && globalAccessKey == InvalidAccessKey)
                {
                    _log.Error("Could not resolve neither primary access key nor global access key");
                    FireLoginFailed("Login failed: could not resolve neither primary access key nor global access key");
                    return false;
                }

                return _security.Login(_user, MowerAccessLevel.AdvancedService, primaryAccessKey, globalAccessKey, mowerNode).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.Error("Failed to lookup global access key");
                _log.Error(e);
                return false;
            }
        }

        public virtual bool LoginService()
        {
            _log.Trace("LoginService");
            return LoginAsync(MowerAccessLevel.Service, 0, ServicePin).GetAwaiter().GetResult();
        }

        public virtual async Task<bool> LoginServiceAsync()
        {
            _log.Trace("LoginServiceAsync");
            return await LoginAsync(MowerAccessLevel.Service, 0, ServicePin);
        }

        /// <summary>
        /// Blocking version of the global lookup in LoginAdvancedAsync; it returns zero, logging
        /// nothing, when storage cannot resolve the key, and caches a successful result.
        /// </summary>
        private uint TryResolveGlobalAccessKey()
        {
            uint globalAccessKey = InvalidAccessKey;
            try
            {
                if (CanResolveAccessKey(Cloud.Devices.DeviceAccessKey.Global))
                {
                    var accessKey = ResolveAccessKey(Cloud.Devices.DeviceAccessKey.Global).GetAwaiter().GetResult();
                    globalAccessKey = Convert.ToUInt32(accessKey, 16); // Global key is supposed to be hexadecimal
                    _globalAccessKeyCache = globalAccessKey;
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to lookup global access key");
                _log.Error(e);
            }
            return globalAccessKey;
        }

        /// <summary>
        /// Blocking version of the primary lookup; unlike the global key, a primary key is never
        /// cached.
        /// </summary>
        private uint TryResolvePrimaryAccessKey()
        {
            uint primaryAccessKey = InvalidAccessKey;
            try
            {
                if (CanResolveAccessKey(Cloud.Devices.DeviceAccessKey.Primary))
                {
                    primaryAccessKey = Convert.ToUInt32(ResolveAccessKey(Cloud.Devices.DeviceAccessKey.Primary).GetAwaiter().GetResult(), 16); // Primary key is supposed to be hexadecimal
                }
                else
                {
                    _log.Warn("Could not resolve primary access key");
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to lookup primary access key");
                _log.Error(e);
            }
            return primaryAccessKey;
        }

        private void FireLoginFailed(string reason)
        {
            OnLoginFailed?.Invoke(reason);
        }

        /// <summary>
        /// Shared by every login that does not target a node and always passes a null node; it
        /// returns false instead of throwing when Init has not supplied security or mower info, or
        /// when Login throws.
        /// </summary>
        private async Task<bool> LoginAsync(MowerAccessLevel accessLevel, uint primaryAccessKey, uint globalAccessKey)
        {
            if (_mowerInfo == null || _security == null)
            {
                _log.Error("Failed to login because _mowerInfo or _security was null");
                return false;
            }

            try
            {
                return await _security.Login(_user, accessLevel, primaryAccessKey, globalAccessKey, null);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        private bool CanResolveAccessKey(Cloud.Devices.DeviceAccessKey type)
        {
            // Storage is null until Init has run with a mower, so no key can be resolved before
            // that.
            return _keyStorage != null && _keyStorage.CanLookup(type);
        }

        private async Task<string> ResolveAccessKey(Cloud.Devices.DeviceAccessKey type)
        {
            _log.Trace($"Looking up access key of type={type}");
            // The serial number is requested again, with argument true, on every lookup, and is
            // the only identifier supplied.
            var serialNumber = await _mowerInfo.GetSerialNumber(true);
            Dictionary<string, string> dictionary = new Dictionary<string, string>{
                { "serialnumber", serialNumber.ToString() },
            };

            // With only a serial number supplied, the result holds at most that entry, and none if
            // it reads "0".
            var identifiers = GetIdentifiers(dictionary);

            return await _keyStorage.GetAccessKeyAsync(identifiers, type, CancellationToken.None);
        }

        /// <summary>
        /// Copies only the five known identifier names from configuration and skips any with value
        /// "0"; a null configuration gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetIdentifiers(IReadOnlyDictionary<string, string> configuration)
        {
            Dictionary<string, string> identifiers = new Dictionary<string, string>();

            var toIdentifierNames = new[] { "serialnumber", "mmiboarduid", "comboarduid", "usboarduid", "mainboarduid" };
            if (configuration != null)
            {
                foreach (var identifierName in toIdentifierNames)
                {
                    if (configuration.ContainsKey(identifierName))
                    {
                        var identifier = configuration[identifierName];

                        //ignore identifier with no value as they are not considered valid identifiers
                        if (identifier == "0")
                        {
                            continue;
                        }

                        if (identifiers.ContainsKey(identifierName))
                        {
                            identifiers[identifierName] = identifier;
                        }
                        else
                        {
                            identifiers.Add(identifierName, identifier);
                        }
                    }
                }
            }

            return identifiers;
        }
    }
}
