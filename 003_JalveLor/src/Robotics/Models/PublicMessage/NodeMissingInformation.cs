using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.PublicMessage
{
    /// <summary>
    /// Counts come straight from the message; nothing checks them against the Nodes list.
    /// </summary>
    public class NodeMissingInformation
    {
        /// <summary>
        /// Nodes that are possibly missing
        /// </summary>
        public List<int> Nodes { get; set; }

        public string NodesAsString
        {
            get
            {
                // Throws if Nodes is null.
                return string.Join(", ", Nodes);
            }
        }

        /// <summary>
        /// Number of nodes that are seen
        /// </summary>
        public int Seen { get; set; }
        
        /// <summary>
        /// Number of nodes that are expected to be seen
        /// </summary>
        public int Expected { get; set; }

        /// <summary>
        /// Number of boards that are possibly missing
        /// Derived property: [<see cref="Expected"/>] - [<see cref="Seen"/>]
        /// </summary>
        public int NumberOfMissingBoards
        {
            get
            {
                // Negative when more nodes are seen than expected. Example: 3 expected and 5 seen
                // gives -2.
                return Expected - Seen;
            }
        }
    }
}
