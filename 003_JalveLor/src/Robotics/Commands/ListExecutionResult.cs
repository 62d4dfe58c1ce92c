/*
 * Groups several command results under one result; Handled still works in code but is left out of
 * Newtonsoft JSON output.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Commands
{
    public class ListExecutionResult : CommandExecutionResult
    {
        public List<CommandExecutionResult> ExecutionResults { get; set; } = new List<CommandExecutionResult>();
        
        [JsonIgnore]
        public override bool Handled { get => base.Handled; set => base.Handled = value; }
    }
}
