/*
 * Parses a printf-style format string into literal pieces around each conversion specifier,
 * counting the specifiers. It later rebuilds the text by placing a value after each piece. The
 * constructor fills _formatParts and NumberOfParameters once, and FormatWithValues only reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using NLog;

[assembly: InternalsVisibleTo("NanoporeMacro")]
namespace JalveLor.RalretraParser;

public class RalretraLogFormat
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Matches one printf specifier, such as "%5.2f" or "%1$d".
    /// </summary>
    private static readonly Regex _printfRegex = new("%" +
                                                     @"(?:\d+\$)?" +//argument_index$
                                                     @"[+-]?(?:[ 0]|'.{1})?" + // flags
                                                     @"-?\d*" + // width
                                                     @"(?:\.\d+)?" + // precision
                                                     @"[bcdeEufFgGiosxXpP]"); // conversion

    private readonly List<string> _formatParts = new List<string>();

    /// <summary>
    /// For "a %d b" the parts are "a " and " b" with one parameter. When the string ends with a
    /// specifier, no trailing part is added, so "v=%d" gives the single part "v=".
    /// </summary>
    public RalretraLogFormat(string inputString)
    {
        var offset = 0;
        while (offset < inputString.Length)
        {
            var match = _printfRegex.Match(inputString, offset);
            if (match.Success == false)
            {
                AddFormatPart(inputString.Substring(offset));
                return;
            }

            AddFormatPart(inputString.SubstringFromTo(offset, match.Index));
            NumberOfParameters++;
            offset = match.Index + match.Length;
        }
    }

    public int NumberOfParameters { get; }

    /// <summary>
    /// A value follows every part, including the last one, and surplus values are appended only
    /// once every specifier has one. With parts "a " and " b" and values 1 and 2 the result is "a 1
    /// b2". Missing values leave nothing where their specifiers were.
    /// </summary>
    public string FormatWithValues(string[] values)
    {
        StringBuilder builder = new StringBuilder();
        var curParam = 0;
        foreach (var part in _formatParts)
        {
            builder.Append(part);
            if (curParam < values.Length)
            {
                builder.Append(values[curParam]);
                curParam++;
            }
        }

        if (curParam >= NumberOfParameters)
        {
            for (int i = curParam; i < values.Length; i++)
            {
                builder.Append(values[i]);
            }
        }
        return builder.ToString();
    }

    private void AddFormatPart(string part)
    {
        // An escaped "%%" in literal text becomes a single percent sign.
        _formatParts.Add(part.Replace("%%", "%"));
    }
}
