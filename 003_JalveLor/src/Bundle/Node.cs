/*
 * Describes one node of a product item, mapped to PascalCase JSON keys such as "NodeType"; each
 * node names a board type, a version and a file, with optional loader and config files.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle {

    public class Node {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("NodeType")]
        public int  NodeType { get; set; }

        [JsonProperty("BoardType")]
        public string  BoardType { get; set; }

        [JsonProperty("Version")]
        public string  Version { get; set; }

        [JsonProperty("FileName")]
        public string  FileName { get; set; }

        /// <summary>
        /// A null value here is left out of written JSON rather than written as null, as it is for
        /// LoaderFileName and ConfigFileName.
        /// </summary>
        [JsonProperty("LoaderVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string  LoaderVersion { get; set; }

        [JsonProperty("LoaderFileName", NullValueHandling = NullValueHandling.Ignore)]
        public string  LoaderFileName { get; set; }

        [JsonProperty("ConfigFileName", NullValueHandling = NullValueHandling.Ignore)]
        public string  ConfigFileName { get; set; }
    }

}
