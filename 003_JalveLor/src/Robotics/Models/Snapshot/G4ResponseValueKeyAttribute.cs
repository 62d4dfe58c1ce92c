using System;

namespace JalveLor.Robotics.Models.Snapshot
{
    /// <summary>
    /// Key of the property's value in a G4 mower response, read by SnapshotPropertyApplicator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class G4ResponseValueKeyAttribute : Attribute
    {
        public G4ResponseValueKeyAttribute(string key, bool useDescriptiveValue)
        {
            Key = key;
            UseDescriptiveValue = useDescriptiveValue;
        }

        public string Key { get; }

        public bool UseDescriptiveValue { get; }
    }
}
