using System;
using JalveLor.Linking;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Contains information about a node on the mower.
    /// </summary>
    public class MowerNode : IMowerNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MowerNode"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The ID.</param>
        public MowerNode(int type, string name, uint? id = null)
        {
            // A null or empty name is rejected, so every node has a name.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Type = type;
            Id = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MowerNode"/> class.
        /// </summary>
        /// <param name="node">The node to create info for.</param>
        public MowerNode(INode node) : this(node.Type, node.Name, node.Id)
        {
        }

        /// <summary>
        /// Gets or sets the node's ID.
        /// </summary>
        public uint? Id { get; set; }

        /// <summary>
        /// Gets or sets node's type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the node's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// NOTE: This value is not used internally, and the property is only available to ensure a smooth upgrade
        /// path. Replace all references to LinkId with Id.
        /// </summary>
        [Obsolete("Use Id instead.")]
        public uint? LinkId => Id;
    }
}
