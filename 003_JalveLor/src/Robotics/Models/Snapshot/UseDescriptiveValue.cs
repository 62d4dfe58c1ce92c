/*
 * Defines a marker attribute whose ShouldUse is always true, since it has no setter or
 * constructor.
 */
using System;

namespace JalveLor.Robotics.Models.Snapshot
{
    public class UseDescriptiveValue : Attribute
    {
        public bool ShouldUse { get; } = true;
    }
}
