/*
 * Describes a console command's arguments. Example joins Command, then the mandatory and optional
 * arguments, with spaces, for instance watch <ralretraCommand> -interval ...; SpecialArguments is
 * left out.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Commands.CommandResults
{
    public class CommandInformationModel
    {
        public string Command { get; set; }

        public string Example => $"{Command} {string.Join(" ", MandatoryArguments)} { string.Join(" ", OptionalArguments)}";

        public List<string> MandatoryArguments { get; set; }
        public List<string> OptionalArguments { get; set; }
        public List<string> SpecialArguments { get; set; }
    }
}
