/*
 * Exception carrying an HTTP status code for errors exchanged as JSON. Parse turns error text into
 * an instance, and ToJson writes one back with the code as a string.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace JalveLor.Net
{
    public class RemoteException : Exception
    {
        public RemoteException(HttpStatusCode code, string message)
            : base(message)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }

        public static RemoteException Parse(object arg)
        {
            if (arg == null)
            {
                return null;
            }

            // An exact type check, so a JSON token is reported as a parse failure; SocketResponse
            // passes the token's JSON text.
            if (arg.GetType() != typeof(string))
            {
                return new RemoteException(HttpStatusCode.InternalServerError, $"Failed to parse remote exception, expected string but got {arg.GetType()}");
            }

            JObject obj;
            try
            {
                // Text that is not a JSON object falls back to code 400 with the whole text as the
                // message, e.g. boom gives BadRequest with message boom.
                obj = JObject.Parse(arg as string);
            }
            catch (Exception)
            {
                obj = new JObject()
                {
                    {"code", 400},
                    {"message", arg as string ?? "Null error."}
                };
            }

            // A missing or non-numeric code leaves code at 0. A missing message uses the status
            // name, e.g. {"code":404} gives message NotFound.
            int.TryParse(obj["code"]?.ToString(), out var code);
            string message;
            message = obj["message"]?.ToString() ?? ((HttpStatusCode)code).ToString();

            return new RemoteException((HttpStatusCode)code, message);
        }

        public JObject ToJson()
        {
            return new JObject
            {
                {"code", ((int) Code).ToString()},
                {"message", Message}
            };
        }
    }
}
