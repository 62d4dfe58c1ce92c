/*
 * Adapts a direct command channel to the send helper interface: a command is sent, its result
 * becomes a failed flag, and its out parameters are copied by key into the response.
 */
using System;
using System.Threading.Tasks;

using JalveLor.Robotics.MowerInterface;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics
{
    internal class PassThroughSendHelper : ISendHelper
    {

        private readonly IAlleZo _alleZo;

        public PassThroughSendHelper(IAlleZo alleZo)
        {
            _alleZo = alleZo;
        }

        public async Task<IResponse> SendAsync(string message, IMowerNode node = null, int? timeoutMs = null)
        {
            // The node argument is not used and the call cannot be cancelled; a null timeout falls
            // back to the channel's own response timeout.
            var response = await _alleZo.SendAsync(message, System.Threading.CancellationToken.None, timeoutMs ?? _alleZo.ResponseTimeout);
            var retVal = new Response()
            {
                Failed = !response.ResponseResult.Equals(ResponseResult.Ok)
            };

            foreach (var (key, ralretraArgument) in response.OutParameters)
            {
                retVal[key] = new ResponseValue(ralretraArgument);
            }

            return retVal;
        }

        public bool CanExecuteCommand(string ralretraCommand, IMowerNode mowerNode = null, System.Collections.Generic.List<string> outParameters = null)
        {
            // Only the command text is checked; the node and out parameter list are not used.
            return _alleZo.CanExecute(ralretraCommand, true);
        }
    }
}
