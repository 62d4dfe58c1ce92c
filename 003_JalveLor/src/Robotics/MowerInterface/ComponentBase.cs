/*
 * Reads named values for a mower component into the component's own properties and returns them,
 * serving from a Cache first when asked. A public GetPropertyValue call validates its names and
 * renews the cache through the overridable RenewCache if it has expired. It then returns a cached
 * value of a supported type. On a miss it finds the property by reflection, fetches the value
 * through the SendHelper method that matches the property's type, stores it with SetValue and
 * reads it back. Subclasses supply properties of the supported types and override RenewCache to
 * refill their cached values.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Exceptions;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Subclasses declare the properties that GetPropertyValue fills, and the Cache is constructed
    /// with this instance, so each component has its own cache.
    /// </summary>
    public abstract class ComponentBase : ICache
    {
        /// <summary> This is automatically set when the constructor is called</summary>
        public Cache.Cache Cache { get; }

        protected SendHelper SendHelper { get; }

        /// <summary>
        /// A null sendHelper fails at construction with ArgumentNullException, before any Cache is
        /// created. cacheEnabled and expiresAfter are passed straight to the Cache.
        /// </summary>
        protected ComponentBase(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter)
        {
            SendHelper = sendHelper ?? throw new ArgumentNullException(nameof(sendHelper));
            Cache = new Cache.Cache(this, expiresAfter, cacheEnabled);
        }

        /// <summary>
        ///     You can ask for the automatic type conversion by setting type parameter "T" to a basic primitive type.
        ///     This will devoid you of the need for casting the result. If you set type parameter to "object", you are required
        ///     to do the result casting yourself.
        /// </summary>
        /// <param name="propertyName">Case SeNsiTIvE name of the properity</param>
        /// <param name="message">Name of the message to use for fetching the value</param>
        /// <param name="valueName">Name of the value to retrieve</param>
        /// <param name="node">Target node</param>
        /// <param name="cached">Try to fetch the value from cache?</param>
        /// <param name="descriptiveValue">
        ///     Get the descriptive value from the server? In some cases
        ///     there is no support for this and it will throw an error.
        /// </param>
        /// <param name="refreshCacheAfterCalled">Renew the cache once the value has been read?</param>
        /// <returns>Cached value, if caching is enabled or if the cache is not expired, if it is updated. Otherwise an exception.</returns>
        /// <exception cref="ComponentBasePropertyNotFound">Property not found</exception>
        /// <exception cref="ComponentBasePropertyTypeNotSupported">Property type not supported</exception>
        public async Task<T> GetPropertyValue<T>(
            string propertyName,
            string message,
            string valueName,
            IMowerNode node = null,
            bool cached = true,
            bool descriptiveValue = false,
            bool refreshCacheAfterCalled = false
        )
        {
            var value = await GetPropertyValue(propertyName, message, valueName, node, cached, descriptiveValue, refreshCacheAfterCalled);
            // A null value from the property yields default(T), so a caller asking for T = int
            // gets 0 rather than an exception.
            if (value == null) return default;
            // A boxed value that already is T is returned directly. Otherwise Convert.ChangeType
            // converts it to T, or to T's underlying type when T is nullable, because ChangeType
            // cannot target Nullable<>. Example: a long? property holding 5, requested as int?,
            // converts 5L to the int 5, which then unboxes into int?. A value that cannot be
            // converted makes ChangeType throw.
            return value is T typed ? typed : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <inheritdoc cref="GetPropertyValue{T}" />
        public async Task<object> GetPropertyValue(
            string propertyName,
            string message,
            string valueName,
            IMowerNode node = null,
            bool cached = true,
            bool descriptiveValue = false,
            bool refreshCacheAfterCalled = false
        )
        {
            // The recursive call leaves out refreshCacheAfterCalled, so it runs the normal path
            // below, validation included. The cache is renewed only afterwards, and the value
            // returned is the one read before the renewal.
            if (refreshCacheAfterCalled)
            {
                var result = await GetPropertyValue(propertyName, message, valueName, node, cached, descriptiveValue);
                await ExecuteRenewCache();
                return result;
            }

            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentNullException(nameof(message));
            if (string.IsNullOrWhiteSpace(valueName))
                throw new ArgumentNullException(nameof(valueName));

            // With cached set to false the cache is neither checked nor renewed, and the value is
            // always fetched through SendHelper.
            if (cached)
            {
                // An expired cache is refilled first through RenewCache, so the lookup below sees
                // the renewed values.
                if (Cache.IsExpired()) await ExecuteRenewCache();
                var value = Cache.GetCachedValue(propertyName);

                // A null cached value counts as a miss and falls through to a fetch. The checks
                // below pass each supported boxed type through as is. Any other type is rejected
                // with ComponentBasePropertyTypeNotSupported instead of being fetched.
                if (value != null)
                {
                    if (value as string != null) return value as string;
                    if (value as long? != null) return value as long?;
                    if (value as ulong? != null) return value as ulong?;
                    if (value as int? != null) return value as int?;
                    if (value as uint? != null) return value as uint?;
                    if (value as ushort? != null) return value as ushort?;
                    if (value as short? != null) return value as short?;
                    if (value as sbyte? != null) return value as sbyte?;
                    if (value as byte? != null) return value as byte?;
                    if (value as bool? != null) return value as bool?;
                    if (value as double? != null) return value as double?;
                    if (value as float? != null) return value as float?;
                    if (value as byte[] != null) return value as byte[];
                    if (value as decimal? != null) return value as decimal?;
                    if (value as DateTime? != null) return value as DateTime?;
                    if (value as Version != null) return value as Version;

                    throw new ComponentBasePropertyTypeNotSupported();
                }
            }

            // UpdatePropertyValue stores the fetched value on the property, so GetValue here reads
            // back what was just fetched.
            var pif = await UpdatePropertyValue(propertyName, message, valueName, node, descriptiveValue);
            return pif.GetValue(this);
        }

        /// <summary>
        ///     Override this to renew your objects cached values.
        /// </summary>
        public virtual Task RenewCache()
        {
            // The base implementation does nothing, so without an override a renewal only runs
            // Cache.BeginUpdate and Cache.EndUpdate.
            return Task.CompletedTask;
        }

        private async Task ExecuteRenewCache()
        {
            // RenewCache runs between Cache.BeginUpdate and Cache.EndUpdate. EndUpdate is reached
            // only after the override's task completes.
            Cache.BeginUpdate();

            await RenewCache();

            Cache.EndUpdate();
        }

        private async Task<PropertyInfo> UpdatePropertyValue(string propertyName, string message, string valueName,
            IMowerNode node, bool descriptiveValue)
        {
            // The search covers the properties of the runtime subclass, not of ComponentBase
            // alone. The first property whose name matches with a case-sensitive ordinal
            // comparison is used.
            var propertyInfos = GetType().GetRuntimeProperties();
            PropertyInfo property = null;
            foreach (var pif in propertyInfos)
                if (pif.Name.Equals(propertyName))
                {
                    property = pif;
                    break;
                }

            if (property == null)
                throw new ComponentBasePropertyNotFound();


            // Dispatch is on the exact declared type. Apart from string, byte[] and Version, only
            // nullable value types are supported, so a property declared as a plain int throws
            // ComponentBasePropertyTypeNotSupported. SetValue needs a settable property and stores
            // null results as well. descriptiveValue is not passed for byte[], and GetString
            // receives an extra null argument.
            if (property.PropertyType == typeof(string))
                property.SetValue(this,
                    await SendHelper.GetString(message, valueName, node, null, descriptiveValue));
            else if (property.PropertyType == typeof(long?))
                property.SetValue(this,
                    await SendHelper.GetNullableInt64(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(ulong?))
                property.SetValue(this,
                    await SendHelper.GetNullableUInt64(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(int?))
                property.SetValue(this,
                    await SendHelper.GetNullableInt32(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(uint?))
                property.SetValue(this,
                    await SendHelper.GetNullableUInt32(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(short?))
                property.SetValue(this,
                    await SendHelper.GetNullableInt16(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(ushort?))
                property.SetValue(this,
                    await SendHelper.GetNullableUInt16(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(sbyte?))
                property.SetValue(this,
                    await SendHelper.GetNullableInt8(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(byte?))
                property.SetValue(this,
                    await SendHelper.GetNullableUInt8(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(bool?))
                property.SetValue(this, await SendHelper.GetNullableBoolean(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(double?))
                property.SetValue(this,
                    await SendHelper.GetNullableDouble(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(float?))
                property.SetValue(this,
                    await SendHelper.GetNullableSingle(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(decimal?))
                property.SetValue(this,
                    await SendHelper.GetNullableDecimal(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(byte[]))
                property.SetValue(this, await SendHelper.Get<byte[]>(message, valueName, node));
            else if (property.PropertyType == typeof(DateTime?))
                property.SetValue(this,
                    await SendHelper.GetNullableDateTime(message, valueName, node, descriptiveValue));
            else if (property.PropertyType == typeof(Version))
                property.SetValue(this, await SendHelper.GetVersion(message, valueName, node, descriptiveValue));
            else
                throw new ComponentBasePropertyTypeNotSupported();

            // Returning the PropertyInfo lets the caller read the stored value without a second
            // lookup.
            return property;
        }
    }
}
