using Newtonsoft.Json;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    /// <summary>
    /// The command of a compiled attribute in its text form: the bare command within the
    /// attribute's family, "Family.Command" across families. It is written to JSON as that text.
    /// </summary>
    [JsonConverter(typeof(CompiledCommandStringJsonConverter))]
    public class CompiledCommand
    {
        private readonly string _text;

        private CompiledCommand(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Null text gives a null command.
        /// </summary>
        public static implicit operator CompiledCommand(string text)
        {
            return text == null ? null : new CompiledCommand(text);
        }

        public static explicit operator string(CompiledCommand command)
        {
            return command?._text;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
