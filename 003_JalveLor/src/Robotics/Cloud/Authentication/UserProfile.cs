using System;
using System.Collections.Generic;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud.Authentication
{
    /// <summary>
    /// A signed-in user: the credentials sent to the cloud services, when they expire, and the
    /// access level the user holds in each role.
    /// </summary>
    public class UserProfile : IUserCredentials
    {
        public string AccessToken { get; }
        public string ApiKey { get; }
        public string XApiKey { get; }

        /// <summary>
        /// UTC time from which the access token is no longer valid.
        /// </summary>
        public DateTime ExpiresOn { get; }

        /// <summary>
        /// Access level per role name; a role not listed gives <see cref="RoleAccessLevel.None"/>.
        /// </summary>
        public IReadOnlyDictionary<string, RoleAccessLevel> Roles { get; }

        public UserProfile(string accessToken, string apiKey, string xApiKey, DateTime expiresOn,
            IReadOnlyDictionary<string, RoleAccessLevel> roles)
        {
            AccessToken = accessToken;
            ApiKey = apiKey;
            XApiKey = xApiKey;
            ExpiresOn = expiresOn.ToUniversalTime();
            Roles = roles ?? new Dictionary<string, RoleAccessLevel>();
        }

        public bool IsExpired => DateTime.UtcNow >= ExpiresOn;

        public RoleAccessLevel GetAccessLevel(string role)
        {
            return role != null && Roles.TryGetValue(role, out var level) ? level : RoleAccessLevel.None;
        }

        public static bool IsNullOrExpired(UserProfile user)
        {
            return user == null || user.IsExpired;
        }

        /// <summary>
        /// Throws unless the user is signed in, not expired and holds at least
        /// <paramref name="minimumAccessLevel"/> in <paramref name="role"/>.
        /// </summary>
        public static void AssertAccessAndThrow(UserProfile user, string role, RoleAccessLevel minimumAccessLevel)
        {
            if (user == null)
                throw new JalveLorUserProfileException("No user is signed in.");
            if (user.IsExpired)
                throw new JalveLorUserProfileException($"The sign-in expired at {user.ExpiresOn:u}.");
            if (user.GetAccessLevel(role) < minimumAccessLevel)
                throw new JalveLorUserProfileException(
                    $"Role '{role}' requires {minimumAccessLevel} access, the user has {user.GetAccessLevel(role)}.");
        }
    }
}
