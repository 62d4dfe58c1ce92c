/*
 * Exception for a failed RALRETRA element whose message joins the command, its result and the
 * given details.
 */
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.Exceptions;
    public class RalretraElementNotOkException(RalretraElement element, string details = "")
        : DemoMowerException($"{element.FamilyAndCommand} failed: {element.ResponseResult}\n{details}")
    {
        public RalretraElement Element { get; } = element;
    }
