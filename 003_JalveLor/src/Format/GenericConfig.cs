using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Format
{
    /// <summary>
    /// A device configuration as the formatter reads and writes it: the device identity and its
    /// nodes.
    /// </summary>
    public class GenericConfig : JalveLorConfig
    {
        public string Version { get; set; }

        public int DeviceGroup { get; set; }

        public int DeviceType { get; set; }

        public int DeviceVariant { get; set; }

        public string ArticleNumber { get; set; }

        public List<GenericNode> Nodes { get; set; } = new List<GenericNode>();
    }

    /// <summary>
    /// One node of a configuration with its attributes.
    /// </summary>
    public class GenericNode
    {
        public GenericNode(string name, int type, string swVersionString, IEnumerable<GenericAttribute> attributes)
        {
            Name = name;
            Type = type;
            SwVersionString = swVersionString;
            Attributes = attributes.ToList();
        }

        public string Name { get; }

        public int Type { get; }

        public string SwVersionString { get; }

        public List<GenericAttribute> Attributes { get; }
    }
}
