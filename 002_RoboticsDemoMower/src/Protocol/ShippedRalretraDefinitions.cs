using System.Text.Json;
using System.Text.Json.Nodes;
using JalveLor.RalretraParser;
using JalveLor.RalretraSync;

namespace Robotics.DemoMower.Protocol
{
    /// <summary>
    /// The RALRETRA definitions of the demo models' nodes ship in the RalretraDefinitions folder
    /// beside this assembly, laid out as the parser's disk cache: cache.json maps each version to the
    /// name of the definition file that serves it.
    /// </summary>
    internal static class ShippedRalretraDefinitions
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static string Folder { get; } = Path.Combine(AppContext.BaseDirectory, "RalretraDefinitions");

        /// <summary>
        /// Saves every shipped definition into the file cache under all the versions it serves, so a
        /// parser reading that cache finds them on disk.
        /// </summary>
        public static void InstallInto(RalretraModelFileCache fileCache)
        {
            var indexFile = Path.Combine(Folder, "cache.json");
            if (!File.Exists(indexFile))
            {
                Logger.Warn("No shipped RALRETRA definitions at {folder}", Folder);
                return;
            }

            var index = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(indexFile))!;
            foreach (var definition in index.GroupBy(entry => entry.Value, entry => entry.Key))
            {
                var versions = definition.ToArray();
                var body = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, definition.Key + ".json")))!.AsObject();
                // An installed definition that is unchanged is not written again, as parsers may be
                // reading it.
                var installed = Path.Combine(fileCache.WorkingDirectory, definition.Key + ".json");
                if (versions.All(fileCache.FileIsInCache) && File.Exists(installed) && File.ReadAllText(installed) == body.ToString())
                {
                    continue;
                }

                var metadata = new RalretraModelMetaData
                {
                    Checksum = new ModelChecksum { Content = definition.Key },
                    FileNames = versions
                };
                fileCache.SaveToDisk(new UninitializedRalretraModel(versions[0], body, metadata));
            }
        }
    }
}
