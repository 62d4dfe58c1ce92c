/*
 * Subclasses tie a property to the key its value has in one mower generation's response, so one
 * property can carry a G3 and a G4 key. The abstract base holds the key and flag that the reader
 * picks by generation.
 */
using System;

namespace JalveLor.Robotics.Models.Snapshot
{
    /// <summary>
    /// Key of the property's value in a mower response of one generation, read by SnapshotPropertyApplicator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ResponseValueKeyAttribute : Attribute
    {
        /// <summary>
        /// Protected, so only the generation subclasses can be applied.
        /// </summary>
        protected ResponseValueKeyAttribute(string key, bool useDescriptiveValue)
        {
            Key = key;
            UseDescriptiveValue = useDescriptiveValue;
        }

        public string Key { get; }

        /// <summary>
        /// Set per key: whether the descriptive form of the response value is used instead of the
        /// raw one.
        /// </summary>
        public bool UseDescriptiveValue { get; }
    }

    public class G3ResponseValueKeyAttribute : ResponseValueKeyAttribute
    {
        public G3ResponseValueKeyAttribute(string key, bool useDescriptiveValue) : base(key, useDescriptiveValue)
        {
        }
    }

    public class G4ResponseValueKeyAttribute : ResponseValueKeyAttribute
    {
        public G4ResponseValueKeyAttribute(string key, bool useDescriptiveValue) : base(key, useDescriptiveValue)
        {
        }
    }
}
