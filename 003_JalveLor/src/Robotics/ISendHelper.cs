/*
 * Sends a message string and separately checks whether a command can run; the node, the timeout in
 * milliseconds and the out-parameter list all default to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics
{
    public interface ISendHelper
    {
        Task<IResponse> SendAsync(string message, IMowerNode node = null, int? timeoutMs = null);
        bool CanExecuteCommand(string ralretraCommand, IMowerNode mowerNode = null, List<string> outParameters = null);
    }
}
