using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// State machine descriptor
    /// </summary>
    public class RalretraStateMachine
    {
        /// <summary>
        /// State machine family.
        /// </summary>
        [JsonPropertyName("family")]
        public string Family { get; set; } = null!;

        /// <summary>
        /// State machine name.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        /// <summary>
        /// Short description of the state machine.
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Type of the state machine.
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; } = null!;

        /// <summary>
        /// A description holding the name of the attribute and parameter used to hold
        /// the current state.
        /// </summary>
        [JsonPropertyName("attribute")]
        public RalretraStateMachineAttribute Attribute { get; set; } = null!;

        /// <summary>
        /// Collection of state machine transitions.
        /// </summary>
        [JsonPropertyName("transitions")]
        public IList<Transition> Transitions { get; set; } = null!;

        /// <summary>
        /// Clone Method.
        /// </summary>
        /// <returns></returns>
        public RalretraStateMachine CloneStateMachine()
        {
            var copyTransitions = new List<Transition>();
            foreach (var t in Transitions)
            {
                // Transitions are copied field by field, so the clone has its own Transition
                // objects.
                copyTransitions.Add(new Transition
                    { Action = t.Action, Condition = t.Condition, From = t.From, To = t.To, Trigger = t.Trigger });
            }

            var statemachine = new RalretraStateMachine
            {
                Family = Family, Name = Name, Description = Description, Transitions = copyTransitions, Type = Type
            };

            // The state machine attribute is copied, including its Family.
            statemachine.Attribute = new RalretraStateMachineAttribute
                { Family = Attribute.Family, Name = Attribute.Name, Param = Attribute.Param };

            return statemachine;
        }
    }
}
