/*
 * Adds two awaitable shortcuts to ISendHelper that send a message through SendAsync, optionally to
 * a node and with a timeout. GetAll copies the whole response into a new dictionary; Get reads one
 * named value through CastParameter, falling back to defaultValue.
 */
namespace JalveLor.Robotics
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MowerInterface;

    public static class SendHelperExtensions
    {
        public static async Task<IDictionary<string, ResponseValue>> GetAll(this ISendHelper sendHelper, string message, IMowerNode node = null, int? timeoutMs = null)
        {
            var response = await sendHelper.SendAsync(message, node, timeoutMs);
            return new Dictionary<string, ResponseValue>(response);
        }

        public static async Task<T> Get<T>(this ISendHelper sendHelper, string message, string valueName, IMowerNode mowerNode = null, T defaultValue = default, int? timeoutMs = null)
        {
            var response = await sendHelper.SendAsync(message, mowerNode, timeoutMs);
            return response.CastParameter(valueName, defaultValue);
        }
    }
}
