/*
 * Result for one watch, carrying its latest response element and node name; GetFormattedTime
 * renders the inherited Time as, for example, 14:03:07.250.
 */
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Commands.CommandResults
{
    public class WatchCommandExecutionResult : CommandExecutionResult
    {
        public RalretraElement RalretraElement { get; set; }
        public string NodeName { get; set; }

        public string GetFormattedTime()
        {
            return Time.ToString("HH:mm:ss.fff");
        }
    }
}
