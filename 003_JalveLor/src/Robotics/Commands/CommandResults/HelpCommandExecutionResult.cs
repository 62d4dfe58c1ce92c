/*
 * Help result whose JSON shape differs from its base: Text is written as Message and omitted when
 * null, Time is omitted when default, Handled is never written, and command descriptions are
 * listed under CommandInformation, which starts empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Commands.CommandResults
{
    public class HelpCommandExecutionResult : CommandExecutionResult
    {
        [JsonProperty("Message", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty("Time", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime Time { get; set; }

        [JsonIgnore]
        public override bool Handled { get; set; }

        [JsonProperty("CommandInformation")]
        public List<CommandInformationModel> CommandInformationModels { get; set; } = new List<CommandInformationModel>();
    }
}
