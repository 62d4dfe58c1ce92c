/*
 * Decodes a socket message, given as JSON text or an already parsed JObject, into a record of id,
 * event name, timestamp, argument token and optional RemoteException. The object overload
 * dispatches on runtime type, and the string overload parses the text and then takes the JObject
 * path, so all three end in the same field reads.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JalveLor.Net
{
    public class SocketResponse
    {
        public SocketResponse(string id, RemoteException error, JToken argument, string eventName, long ts)
        {
            Id = id;
            Error = error;
            Argument = argument;
            Event = eventName;
            Ts = ts;
        }

        public long Ts { get;  private set; }

        public string Event { get; private set; }

        public string Id { get; private set; }

        public RemoteException Error { get; private set; }

        public JToken Argument { get; private set; }

        public static SocketResponse Parse(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            // Only string and JObject are accepted; any other type, including other JSON tokens
            // such as JArray, throws InvalidCastException.
            var str = obj as string;
            if (str != null)
            {
                return Parse(str);
            }

            var json = obj as JObject;
            if (json != null)
            {
                return Parse(json);
            }
            throw new InvalidCastException($"The type {obj.GetType().Name} can not be converted into a {nameof(SocketResponse)} object.");
        }

        public static SocketResponse Parse(JObject json)
        {
            // Absent or JSON-null fields keep these defaults: empty strings for id and event, 0
            // for ts, and null for error and argument.
            var uid = string.Empty;
            var evt = string.Empty;
            long ts = 0;
            RemoteException error = null;
            JToken arg = null;

            if (json["id"] != null && json["id"].Type != JTokenType.Null)
            {
                uid = json["id"].ToString();
            }
            if (json["error"] != null && json["error"].Type != JTokenType.Null)
            {
                // The error token is passed as its JSON text, since RemoteException.Parse
                // expects a string.
                error = RemoteException.Parse(json["error"].ToString());
            }
            if (json["arg"] != null && json["arg"].Type != JTokenType.Null)
            {
                arg = json["arg"];
            }
            if (json["event"] != null && json["event"].Type != JTokenType.Null)
            {
                evt = json["event"].ToString();
            }

            if (json["ts"] != null && json["ts"].Type != JTokenType.Null)
            {
                // A ts that is not a whole number in long range, e.g. 1.5, leaves ts at 0, because
                // TryParse writes 0 on failure.
                long.TryParse(json["ts"].ToString(), out ts);
            }
            return new SocketResponse(uid, error, arg, evt, ts);
        }

        public static SocketResponse Parse(string value)
        {
            // JSON text whose root is not an object makes JObject.Parse throw.
            return Parse(JObject.Parse(value));
        }
    }
}
