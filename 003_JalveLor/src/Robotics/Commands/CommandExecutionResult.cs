/*
 * Carries one command's outcome: whether it succeeded, whether it was handled, a message and a
 * time.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Commands
{
    public class CommandExecutionResult
    {
        public bool Success { get; set; }
        public virtual bool Handled { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }
}
