/*
 * Turns device responses into JSON-ready objects: a result code written as its enum name, an
 * optional message, and output parameters keyed by name. Convert turns one RalretraElement into
 * one model, or a list of watch results into one model per result. In the watch case, each
 * parameter also carries the watch's node name and formatted time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using JalveLor.Robotics.Commands.CommandResults;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraServer.Json
{
    public class RalretraServerMessageResponse
    {
        /// <summary>
        /// StringEnumConverter writes the result as its name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public virtual ResponseResult ResponseResult { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        
        public RalretraServerMessageResponse() {}   
    }
    
    public class RalretraServerJsonModel: RalretraServerMessageResponse
    {
        public Dictionary<string, RalretraServerArgumentModel> OutParameters { get; set; } = new Dictionary<string, RalretraServerArgumentModel>();

        /// <summary>
        /// The private constructor means instances are created only by the Convert methods.
        /// </summary>
        private RalretraServerJsonModel() {}
        
        public static RalretraServerJsonModel Convert(RalretraElement ralretraElement)
        {
            // Parameters here use the constructor without node and time, so Node and
            // LatestExecutionTime stay null.
            return new RalretraServerJsonModel
            {
                ResponseResult = ralretraElement.ResponseResult,
                OutParameters = ralretraElement.OutParameters.ToDictionary(pair => pair.Key, pair => new RalretraServerArgumentModel(pair.Value))
            };
        }

        public static List<RalretraServerJsonModel> Convert(List<WatchCommandExecutionResult> watchExecutionResults)
        {
            var returnList = new List<RalretraServerJsonModel>();

            foreach (var watchResult in watchExecutionResults)
            {
                var ralretraServerJsonModel = new RalretraServerJsonModel
                {
                    ResponseResult = watchResult.RalretraElement.ResponseResult,
                    OutParameters = new Dictionary<string, RalretraServerArgumentModel>()
                };

                foreach (var param in watchResult.RalretraElement.OutParameters)
                {
                    ralretraServerJsonModel.OutParameters.Add(param.Key, new RalretraServerArgumentModel(param.Value ,watchResult.GetFormattedTime(), watchResult.NodeName));
                }
                
                returnList.Add(ralretraServerJsonModel);
            }
            
            return returnList;
        }
    }
}
