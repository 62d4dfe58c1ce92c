/*
 * Identifies a node in a form that can be stored as JSON and later matched against whatever nodes
 * are present. It holds the node's name, type and static id, with a static id of 0 stored as null.
 * ClosestMatch uses the static id when one is stored and otherwise falls back to name and type.
 * Null fields are left out when serializing.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using JalveLor.Exceptions;
using JalveLor.Linking;
using JalveLor.AlleZo;

namespace JalveLor.Watches
{
    public class WatchNodeModel
    {
        private static readonly JsonSerializerSettings _settings = new()
                                                                     {
                                                                       NullValueHandling = NullValueHandling.Ignore
                                                                     };

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; private set; }

        [JsonProperty("type")]
        public int? Type { get; private set; }

        [JsonProperty("staticId")]
        public byte? StaticId { get; private set; }

        /// <summary>
        /// A StaticId of 0 becomes null, so a model of such a node is later matched by name and
        /// type rather than by id.
        /// </summary>
        public static WatchNodeModel FromNode(INode node)
        {
            return new WatchNodeModel
            {
                Name = node.Name,
                Type = node.Type,
                StaticId = node.StaticId == 0 ? null : node.StaticId
            };
        }

        /// <summary>
        /// Looks the node up by exact name in the host's node list and throws a JalveLorException
        /// when no node has that name. If several match, the first one is used.
        /// </summary>
        public static WatchNodeModel FromAlleZo(IAlleZo alleZo, string nodeName)
        {
            var node = (from n in alleZo.LinkHost.Nodes
                        where n.Name == nodeName
                        select n).FirstOrDefault();

            if (node == null)
                throw new JalveLorException($"Could not find node with name={nodeName}");

            return new WatchNodeModel
            {
                Name = node.Name,
                Type = node.Type,
                StaticId = node.StaticId == 0 ? null : node.StaticId
            };
        }

        public static WatchNodeModel FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WatchNodeModel>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, _settings);
        }

        /// <summary>
        ///     Find the most matching node from a collection of nodes.
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public INode ClosestMatch(System.Collections.Generic.IEnumerable<INode> nodes)
        {
            // A stored static id takes priority, and the name and type are then ignored. If no
            // node carries that id, the result is null, with no fallback to name.
            if(StaticId == null)
            {
                return FindByNameAndType(nodes);
            } else
            {
                return FindByStaticId(nodes);
            }
        }

        private INode FindByStaticId(System.Collections.Generic.IEnumerable<INode> nodes)
        {
            var id = this.StaticId;
            // Example: a stored id of 5 matches only a node whose StaticId is 5.
            return (from v in nodes
                    where v.StaticId.Equals(id)
                    select v).FirstOrDefault();
        }

        private INode FindByNameAndType(System.Collections.Generic.IEnumerable<INode> nodes)
        {
            var type = this.Type;
            var name = this.Name;
            // A null type matches any type. The name test is a substring match, so "Arm" matches
            // "Arm2"; an exact name is preferred, otherwise the first hit in enumeration order wins.
            var node = (from v in nodes
                        where type == null || type.Equals(v.Type)
                        where (v.Name.Contains(name))
                        orderby (v.Name == name ? 0 : 1)
                        select v).FirstOrDefault();
            return node;
        } 
    }
}
