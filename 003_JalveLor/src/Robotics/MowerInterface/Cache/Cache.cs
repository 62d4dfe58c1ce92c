using System;
using System.Linq;
using System.Reflection;

namespace JalveLor.Robotics.MowerInterface.Cache
{
    /// <summary>
    /// Cache of a component: the values are the component's own properties marked with
    /// <see cref="CacheIncludeAttribute" />, read by reflection. They count as fresh until
    /// expiresAfter has passed since the last update.
    /// </summary>
    public class Cache
    {
        private readonly ComponentBase _owner;
        private readonly TimeSpan _expiresAfter;
        private readonly bool _cacheEnabled;
        private DateTime? _updatedAt;

        public Cache(ComponentBase owner, TimeSpan expiresAfter, bool cacheEnabled)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _expiresAfter = expiresAfter;
            _cacheEnabled = cacheEnabled;
        }

        /// <summary>
        /// Expired when caching is off, when it was never updated, or when the time is up.
        /// </summary>
        public bool IsExpired()
        {
            return !_cacheEnabled || _updatedAt == null || DateTime.UtcNow - _updatedAt.Value >= _expiresAfter;
        }

        /// <summary>
        /// The value of the owner's cached property, or null when the property is not cached.
        /// </summary>
        public object GetCachedValue(string propertyName)
        {
            return GetCachedProperties().FirstOrDefault(p => p.Name == propertyName)?.GetValue(_owner);
        }

        /// <summary>
        /// Clears the cached values before the owner renews them.
        /// </summary>
        public void BeginUpdate()
        {
            _updatedAt = null;
            foreach (var property in GetCachedProperties())
                property.SetValue(_owner, null);
        }

        /// <summary>
        /// Starts the time the renewed values stay fresh.
        /// </summary>
        public void EndUpdate()
        {
            _updatedAt = DateTime.UtcNow;
        }

        private PropertyInfo[] GetCachedProperties()
        {
            return _owner.GetType().GetRuntimeProperties()
                .Where(p => p.GetCustomAttribute<CacheIncludeAttribute>() != null && p.CanWrite)
                .ToArray();
        }
    }
}
