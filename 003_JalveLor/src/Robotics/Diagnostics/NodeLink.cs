/*
 * Pairs a source and a target node type; both are set once by the constructor and only read
 * afterwards.
 */
namespace JalveLor.Robotics.Diagnostics
{
    public class NodeLink
    {
        public NodeLink(NodeType sourceNode, NodeType targetNode)
        {
            SourceNode = sourceNode;
            TargetNode = targetNode;
        }
        
        public NodeType SourceNode { get; }
        public NodeType TargetNode { get; }
    }
}
