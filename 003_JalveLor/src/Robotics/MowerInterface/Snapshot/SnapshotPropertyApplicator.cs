using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models.Snapshot;
using Newtonsoft.Json;

namespace JalveLor.Robotics.MowerInterface.Snapshot
{
    /// <summary>
    /// Fills a model's properties from the values of a mower response.
    /// </summary>
    public static class SnapshotPropertyApplicator
    {
        /// <summary>
        /// Each writable property takes the response value under its key: the generation's
        /// ResponseValueKey attribute, else its JsonProperty name, else its own name (matched case-insensitively
        /// when no exact key is there). Properties whose key is missing or whose value does not convert keep their defaults.
        /// </summary>
        public static T Applicator<T>(IDictionary<string, ResponseValue> values, Generation generation) where T : new()
        {
            var model = new T();
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var (key, useDescriptiveValue) = GetKey(property, generation);
                if (!values.TryGetValue(key, out var value))
                    value = values.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
                if (value != null && value.TryConvert(property.PropertyType, useDescriptiveValue, out var result))
                    property.SetValue(model, result);
            }

            return model;
        }

        private static (string, bool) GetKey(PropertyInfo property, Generation generation)
        {
            var useDescriptiveValue = property.GetCustomAttribute<UseDescriptiveValue>()?.ShouldUse ?? false;
            var keyType = generation == Generation.G3 ? typeof(G3ResponseValueKeyAttribute) : typeof(G4ResponseValueKeyAttribute);
            if (property.GetCustomAttribute(keyType) is ResponseValueKeyAttribute key)
                return (key.Key, key.UseDescriptiveValue || useDescriptiveValue);
            return (property.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? property.Name, useDescriptiveValue);
        }
    }
}
