using System;

namespace JalveLor.Robotics.Models.Snapshot
{
    /// <summary>
    /// Key of the property's value in a G3 mower response, read by SnapshotPropertyApplicator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class G3ResponseValueKeyAttribute : Attribute
    {
        public G3ResponseValueKeyAttribute(string key, bool useDescriptiveValue)
        {
            Key = key;
            UseDescriptiveValue = useDescriptiveValue;
        }

        public string Key { get; }

        public bool UseDescriptiveValue { get; }
    }
}
