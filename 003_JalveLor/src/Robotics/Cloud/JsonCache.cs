/*
 * Stores JObjects as files named by id with a .json extension under one folder, and reads them
 * back. Get and Set both reject a blank id. Failures are logged instead of thrown, making Get
 * return null and Set return false.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NLog;
using Newtonsoft.Json.Linq;

namespace JalveLor.Robotics.Cloud
{
    public class JsonCache : IJsonCache
    {
        private readonly string _folder;

        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public JsonCache(string folder)
        {
            _folder = folder;

            // Appending the separator lets paths be built by plain concatenation, e.g. folder
            // "cache" and id "a" give "cache/a.json" where the separator is "/".
            if (!_folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                _folder += Path.DirectorySeparatorChar;
            }
        }

        public JObject Get(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            if (File.Exists(_folder + id + ".json"))
            {
                try
                {
                    return JObject.Parse(File.ReadAllText(_folder + id + ".json"));
                }
                catch (Exception e)
                {
                    _log?.Error(e);
                }
            }

            return null;
        }

        public bool Set(string id, JObject value)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            // A null value is written as an empty object, so a later Get returns {} rather than
            // null.
            value = value ?? new JObject();

            try
            {
                // The folder is created on the first write, so a Get before any Set finds no file
                // and returns null.
                if (!Directory.Exists(_folder))
                {
                    Directory.CreateDirectory(_folder);
                }

                File.WriteAllText(_folder + id + ".json", value.ToString());
            }
            catch (Exception e)
            {
                _log?.Error(e);
                return false;
            }

            return true;
        }
    }
}
