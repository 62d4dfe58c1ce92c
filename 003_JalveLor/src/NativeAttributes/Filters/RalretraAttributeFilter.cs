/*
 * Parses a "Family/Cmd[2](key: value, ...)" path into family-or-tag, command, optional numeric
 * index and an argument dictionary. A path without exactly two segments sets only FamilyOrTag and
 * leaves Arguments null.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.NativeAttributes.Filters
{
    public class RalretraAttributeFilter : INativeAttributeFilter
    {
        /// <summary>
        /// Takes a path on form $"{familyOrTagName}/{commandName}[1](migrate: true)"
        /// </summary>
        public RalretraAttributeFilter(string filter)
        {
            Apply(filter);
        }

        public string FamilyOrTag { get; set; }

        public string Cmd { get; set; }

        public uint? Index { get; set; }

        public Dictionary<string, string> Arguments { get; set; }

        /// <summary>
        /// Requires a '(' in the segment; without one, IndexOf gives -1 and Substring throws.
        /// </summary>
        private static string GetCmdWithoutParams(string s) => s.Substring(0, s.IndexOf('('));

        private static Dictionary<string, string> GetArguments(string s)
        {
            var arguments = new Dictionary<string, string>();
            var allArgs = GetAllArgs(s);
            // Runs on the whole filter after the first '(' with every ')' removed. Each comma part
            // must hold a ':' and a key not seen before, or the index or Add throws.
            foreach (var arg in allArgs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var argSplit = arg.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                arguments.Add(argSplit[0].Trim(), argSplit[1].Trim());
            }
            return arguments;
        }

        private static string GetAllArgs(string s) => s.Substring(s.IndexOf('(') + 1).Replace(")", "");

        private static readonly string[] _delimiter = { "/" };

        private void Apply(String filter)
        {
            string[] parts = filter.Split(_delimiter, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                FamilyOrTag = parts[0];
            }

            if (parts.Length == 2)
            {
                Cmd = GetCmdWithoutParams(parts[1]);
                var bracket = Cmd.IndexOf('[');
                if (bracket >= 0)
                {
                    // A non-numeric bracket such as "[x]" leaves Index null but is still cut from
                    // Cmd.
                    if (uint.TryParse(Cmd.Substring(bracket + 1).TrimEnd(']'), out var index))
                    {
                        Index = index;
                    }
                    Cmd = Cmd.Substring(0, bracket);
                }
                Arguments = GetArguments(filter);
            }
        }
    }
}
