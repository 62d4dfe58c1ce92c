/*
 * Snapshots a link node's Type and Name, not its Id; BoardType stays settable so MowerInitializer
 * can fill it after querying the board.
 */
using System;
using JalveLor.Linking;

namespace JalveLor.Robotics.MowerInterface
{
    public sealed class NodeSpec : INodeSpec
    {
        public NodeSpec(INode node, Version boardType = null)
        {
            Type = node.Type;
            Name = node.Name;
            BoardType = boardType;
        }

        public int Type { get; }
            
        public string Name { get; }
            
        public Version BoardType { get; set; }
    }
}
