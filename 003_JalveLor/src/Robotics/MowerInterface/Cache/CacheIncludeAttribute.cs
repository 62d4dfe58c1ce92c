using System;

namespace JalveLor.Robotics.MowerInterface.Cache
{
    /// <summary>
    /// Marks a property of a <see cref="ComponentBase" /> whose value the component's <see cref="Cache" /> holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CacheIncludeAttribute : Attribute
    {
    }
}
