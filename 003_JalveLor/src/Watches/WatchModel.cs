using Newtonsoft.Json;
using JalveLor.Linking;
using System.ComponentModel;
namespace JalveLor.Watches
{
    public class WatchModel
    {
        /// <summary>
        /// Null properties are left out of the output, so a watch without a node writes no "node"
        /// key at all.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new()
                                                                     {
                                                                       NullValueHandling = NullValueHandling.Ignore
                                                                     };

        [JsonProperty("node")]                                                              
        public WatchNodeModel Node { get; set; }

        /// <summary>
        /// Deserializing JSON that lacks "command" throws instead of yielding a watch with no
        /// command.
        /// </summary>
        [JsonProperty("command", Required = Required.Always)]                               
        public string RalretraCommand { get; set; }

        /// <summary>
        /// When "interval" is absent the value 500 is filled in, so files written without it still
        /// load with a usable interval.
        /// </summary>
        [JsonProperty("interval", DefaultValueHandling = DefaultValueHandling.Populate)]                         
        [DefaultValue(500)]
        public int Interval { get; set; }

        /// <summary>
        ///     Convert an IWatch to watch model the watch can be serialized.
        ///     The conversion will include any nodeName if present as references to nodes are never persisted to JSON
        /// </summary>
        /// <param name="watch"></param>
        /// <returns></returns>
        public static WatchModel FromWatch(IWatch watch)
        {
            // Only a Watch with a node name carries a node; any other IWatch, or one with no name,
            // is saved without one.
            if (watch is Watch w && w.NodeName != null)
                return new WatchModel
                {
                    Node = WatchNodeModel.FromAlleZo(w.Device, w.NodeName),
                    RalretraCommand = w.RalretraCommand,
                    Interval = w.Interval
                };

            return new WatchModel
            {
                Node = null,
                RalretraCommand = watch.RalretraCommand,
                Interval = watch.Interval
            };
        }

        /// <summary>
        ///     De-serialize a watch from JSON
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static WatchModel FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WatchModel>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, _settings);
        }
    }
}
