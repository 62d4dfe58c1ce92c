using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NLog;
using Newtonsoft.Json;

namespace JalveLor.Statistics
{
    /// <summary>
    /// Each resource contains values that represents where in the background,
    /// the resource is stored.
    /// </summary>
    public sealed class ResourceContainer : IResourceContainer
    {
        private readonly string _defaultResourceGroup;
        private readonly string _outputFolder;

        /// <summary>
        /// Makes it possible to store a single resource by for example moving a file to a
        /// specific bakground store. The placement is depending in the background service used.
        /// 
        /// The resource group makes it possible to download a specific batch of resources in
        /// order to processed them.
        /// 
        /// Tag means a named resources, for example log or snaphot.
        /// </summary>
        [JsonProperty("resources")]
        public Dictionary<string,Dictionary<string,string>> ResourceIndex { get; private set; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Live Resource objects by group; ResourceIndex holds the matching name-to-path entries
        /// that are serialized.
        /// </summary>
        public Dictionary<string, List<Resource>> ResourceGroups { get; private set; } = new Dictionary<string, List<Resource>>();

        public ResourceContainer(string id, string defaultResourceGroup, string outputFolder)
        {
            _defaultResourceGroup = defaultResourceGroup;
            _outputFolder = outputFolder;
            Id = id;
            AssertResourceName(_defaultResourceGroup);
        }

        /// <summary>
        /// Gets a unique resource identifier. In case the resource is a file, it could represent
        /// the name of the file (Without the extension) that the resource is currently stored in.
        /// </summary>
        public string Id {  get; }

        /// <summary>
        /// Returns a dictionary containing all resources an their sub-resources where the 
        /// key is the group name, and the value is a dictionary containing names and their uri 
        /// location.
        /// </summary>
        public IReadOnlyDictionary<string, Dictionary<string, string>> Resources
        {
            get
            {
                return ResourceIndex;
            }
        }

        /// <summary>
        /// Adds or replaces the uri for a name, creating the group on first use.
        /// </summary>
        public void SetResourceUri(string group, string name, Uri uri)
        {
            if(!ResourceIndex.ContainsKey(group))
            {
                ResourceIndex.Add(group, new Dictionary<string, string>());
            }
            var groupDictionary = ResourceIndex[group];
            if(groupDictionary.ContainsKey(name))
            {
                groupDictionary[name] = uri.ToString();
            }
            else
            {
                groupDictionary.Add(name, uri.ToString());
            }
        }

        /// <summary>
        /// Creates a new resource attached to this container, uri will contain the file path unless 
        /// otherwise stated.
        /// </summary>
        /// <param name="name">A resource name or identifier, must adhere to the following regex [A-Za-z0-9\-].{1,32}</param>
        /// <param name="deleteOnSuccess">flags if the resource should be deleted if the test and statistics where successful</param>
        /// <param name="group">The resource group, for example a file extension (Maybe be null or empty)</param>
        /// <param name="extension">The file extension of the resource</param>
        public Resource GetResource(string name, bool deleteOnSuccess = false, string group = null, string extension = "bin")
        {
            // Empty group falls back to the default; the extension loses any leading dots, so
            // ".log" becomes "log".
            group = string.IsNullOrWhiteSpace(group) ? _defaultResourceGroup : group;
            extension = string.IsNullOrWhiteSpace(extension) ? "bin" : extension.TrimStart('.');
            AssertResourceName(group);
            AssertResourceName(name);
            AssertResourceName(extension);


            // Asking again for the same name in the same group returns the existing resource, so
            // the file is not reopened.
            if(ResourceGroups.ContainsKey(group))
            {
                var index = ResourceGroups[group].FindIndex(s => s.Name == name);
                if(index > -1)
                {
                    return ResourceGroups[group][index];
                }
            }

            // Path is folder + separator + "{Id}.{name}.{extension}" for the default group and
            // "{Id}.{group}.{name}.{extension}" for other groups, for example id "r1", name
            // "log" and the default extension give ".../r1.log.bin".
            var basePath = string.IsNullOrWhiteSpace(_outputFolder) ? DirectoryHelper.GetApplicationDataFolder() : _outputFolder;
            basePath += !basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? Path.DirectorySeparatorChar.ToString() : "";
            basePath += group == _defaultResourceGroup ? $"{Id}.{name}.{extension}" : $"{Id}.{group}.{name}.{extension}";

            var resource = new Resource(name, basePath, deleteOnSuccess);
            if(!ResourceGroups.ContainsKey(group))
            {
                ResourceGroups.Add(group, new List<Resource>());
            }
            if(!ResourceIndex.ContainsKey(group))
            {
                ResourceIndex.Add(group, new Dictionary<string, string>());
            }
            ResourceGroups[group].Add(resource);
            // Add throws if the name is already indexed, for example through SetResourceUri,
            // without a live resource.
            ResourceIndex[group].Add(name, basePath);
            return resource;
        }

        /// <summary>
        /// Gets the container id, used as the file name without extension.
        /// </summary>
        public string GetFilenameWithoutExtension()
        {
            return Id;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        private static void AssertResourceName(string name) 
        { 
            // Must be 1 to 32 characters, only ASCII letters, digits or dash; no dots, so each
            // part of the file name stays separate.
            if(string.IsNullOrWhiteSpace(name) || name.Length > 32 || !Regex.IsMatch(name,"^[A-Za-z0-9-]+$"))
            {
                throw new ArgumentException("Resource name, group or extension may only contain characters a-z, digits or dash, be between one and 32 characters long."); 
            }
        }
    }
}
