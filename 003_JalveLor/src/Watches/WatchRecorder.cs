/*
 * Buffers watch readings in memory as timestamped rows and can copy an existing watch file to
 * another path. AddEntry stores one row per call, keyed by argument name plus watch id. AddHeaders
 * resets the column list so DateTime always comes first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public class WatchRecorder
    {
        public string WatchFolder => DirectoryHelper.GetApplicationDataFolder() + Path.DirectorySeparatorChar;

        public string WatchFile { get; private set; }

        private readonly List<RecordedValue> _watchValues = [];
        private readonly List<string> _headers = [];
        private const string DateTimeHeader = "DateTime";

        public void ClearWatchValues()
        {
            _watchValues.Clear();
        }

        public void AddHeaders(List<string> headers)
        {
            _headers.Clear();
            _headers.Add(DateTimeHeader);
            _headers.AddRange(headers);
        }

        public void Export(string fileName)
        {
            // Export does nothing when the folder or the file is missing. File.Copy throws if
            // fileName already exists.
            if (!Directory.Exists(WatchFolder))
                return;

            if (!File.Exists(WatchFile))
                return;

            File.Copy(WatchFile, fileName);
        }

        public void AddEntry(int id, Dictionary<string, RalretraArgument> entry)
        {
            var values = new Dictionary<string, object>();
            foreach (var (key, value) in entry)
                values.Add($"{key} {id}", value.ValueAsDynamic);

            _watchValues.Add(new RecordedValue()
            {
                DateTime = DateTime.Now,
                ValuesDictionary = values
            });
        }
    }
}
