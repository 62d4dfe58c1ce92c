/*
 * Holds a timestamp together with named values, each stored as an untyped object.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Watches
{
    public class RecordedValue
    {
        public DateTime DateTime { get; set; }
        public Dictionary<string, object> ValuesDictionary { get; set; }
    }
}
