using System;

using JalveLor.Linking;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics
{
    /// <summary>
    /// IMowerNode implementation for DeviceQuery, where no link host node exists yet.
    /// </summary>
    internal class InternalMowerNode : IMowerNode
    {
        /// <summary>
        /// Name, type and id are copied now, so later changes to the node are not reflected.
        /// </summary>
        public InternalMowerNode(INode node)
        {
            Name = node.Name;
            Type = node.Type;
            Id = node.Id;
        }

        public string Name { get; set; }
        public int Type { get; set; }
        public uint? Id { get; set; }
        [Obsolete("Use Id instead.")]
        public uint? LinkId => Id;
    }
}
