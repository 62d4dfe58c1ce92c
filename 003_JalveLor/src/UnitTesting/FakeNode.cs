/*
 * A scripted node that answers SendAsync from preset data instead of a device. The answer is found
 * by exact message text first, then by the text before "(", checking the static CommandDictionary
 * before the callback table. Each value in the answer becomes an out-parameter whose simple type
 * follows its .NET type. Version and DateTime values are converted to numeric form.
 */
using JalveLor.Linking;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.UnitTesting
{
    public class FakeNode : DeviceNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FakeNode"/> class.
        /// </summary>
        public FakeNode(IAlleZo device, ILoginHandler loginService, NodeDescriptor descriptor, uint linkId, ILinkable parent, ILinkHost host)
            : base(device, loginService, descriptor, linkId, parent, host)
        {
            this.CallbackCommandDictionary = new Dictionary<string, Func<Dictionary<string, object>>>();
        }

        /// <summary>
        /// Must be set before SendAsync is used; RalretraUnitTestEnvironment always assigns it,
        /// using an empty dictionary when none is given.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> CommandDictionary { get; set; }

        public Dictionary<string, Func<Dictionary<string, object>>> CallbackCommandDictionary { get; set; }

        public bool IsDefaultNode { get; set; }

        public override Task<RalretraElement> SendAsync(string message, CancellationToken cancel, int timeoutMs = 300, bool silent = false, RalretraModel model = null, uint? linkId = null)
        {
            // E.g. "Fam.Cmd(5)" first tries that exact key, then "Fam.Cmd".
            var response = this.GetResponse(message);
            if (response == null)
            {
                // if no parameter was already sent
                response = this.GetResponse(message.Split('(')[0]);
                if (response == null)
                {
                    // An unscripted command yields NoRalretraElement rather than null or an exception.
                    return Task.FromResult<RalretraElement>(new NoRalretraElement());
                }
            }

            var elem = new RalretraElement();
            // Only reached when an answer was found; the message must then contain a ".",
            // otherwise index 1 is out of range.
            var splittedAction = message.Split('.');
            elem.Family = splittedAction[0];
            elem.Command = splittedAction[1].Split('(')[0];
            foreach (var (key, value) in response)
            {
                var argument = new RalretraArgument
                {
                    Name = key,
                    Type = new RalretraTypeElement
                    {
                        SimpleType = this.GetRalretraSimpleTypeFromNativeType(value),
                    },
                };
                if (value is Version version)
                {
                    // switch bytes manually to version
                    var byteArray = new byte[] { (byte)version.Minor, (byte)version.Major };
                    argument.Value = BitConverter.ToUInt16(byteArray);
                }
                else if (value is DateTime dateTimeValue)
                {
                    // The value is treated as UTC whatever its Kind, e.g. 1970-01-01 00:01:00
                    // gives 60.
                    argument.Value = new DateTimeOffset(DateTime.SpecifyKind(dateTimeValue, DateTimeKind.Unspecified), TimeSpan.Zero).ToUnixTimeSeconds();
                }
                else
                {
                    argument.Value = value;
                }

                elem.OutParameters.Add(key, argument);
            }

            elem.Sent = Array.Empty<byte>();

            return Task.FromResult<RalretraElement>(elem);
        }

        public void AddCallbackCommand(string command, Func<Dictionary<string, object>> commandCallback)
        {
            // Dictionary.Add throws ArgumentException if the command already has a callback.
            this.CallbackCommandDictionary.Add(command, commandCallback);
        }

        private Dictionary<string, object> GetResponse(string message)
        {
            Dictionary<string, object> responseParameter;
            // A static answer takes precedence over a callback registered for the same key.
            if (this.CommandDictionary.TryGetValue(message, out responseParameter))
            {
                return responseParameter;
            }

            if (this.CallbackCommandDictionary.TryGetValue(message, out var callback))
            {
                // The callback runs on every matching send, so its answer can change from call to
                // call.
                responseParameter = callback.Invoke();
            }
            else
            {
                return null;
            }

            return responseParameter;
        }

        private RalretraSimpleType GetRalretraSimpleTypeFromNativeType(object value)
        {
            if (value is int)
            {
                return RalretraSimpleType.Int32;
            }
            else if (value is uint)
            {
                return RalretraSimpleType.UInt32;
            }
            else if (value is short)
            {
                return RalretraSimpleType.Int16;
            }
            else if (value is ushort)
            {
                return RalretraSimpleType.UInt16;
            }
            else if (value is bool)
            {
                return RalretraSimpleType.Bool;
            }
            else if (value is byte[])
            {
                return RalretraSimpleType.ByteArray;
            }
            else if (value is Version)
            {
                return RalretraSimpleType.RoboticsVersion;
            }
            else if (value is string)
            {
                return RalretraSimpleType.Ascii;
            }
            else if (value is DateTime)
            {
                return RalretraSimpleType.UnixTime;
            }

            // Any other type, e.g. long or double, cannot be scripted and makes SendAsync throw.
            throw new NotImplementedException();
        }
    }
}
