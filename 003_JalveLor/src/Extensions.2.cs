using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using JalveLor.Exceptions;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using JalveLor.RalretraParser;
using NLog;

namespace JalveLor
{
    public static class Extensions
    {
        public static string StringJoin(this IEnumerable<string> collection, string seperator)
        {
            return string.Join(seperator, collection);
        }

        /// <summary>
        /// Splits a string using a character separator ignoring empty entries
        /// and removing whitespaces around splitted values.
        /// </summary>
        public static string[] SplitTrim(this string str, char separator)
        {
            // For example, " a | | b " gives ["a","b"], and blank input gives an empty array. str
            // must not be null.
            return str.Split(separator, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
