using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Statistics
{
    /// <summary>
    /// An interface for adding resources to a container. Usually used during statistics logging, where
    /// every log entry can have multiple resources. This could preferably have been called an
    /// IStatisticsLog or similar.
    /// </summary>
    public interface IResourceContainer
    {
        /// <summary>
        /// All resources added during this statistics logging or event.
        /// </summary>
        IReadOnlyDictionary<string, Dictionary<string, string>> Resources { get; }

        /// <summary>
        /// Get a resource by name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="deleteOnSuccess">Remove the file when all log entries have successfully been sent. Otherwise,
        /// files will be kept on the file system, but will still be marked as unsent, so they will be sent next time.</param>
        /// <param name="group">The resource group, this is a subfolder where the files are stored.</param>
        /// <param name="extension">The file extension.</param>
        /// <returns>A fetched resource object. Either a reference to an existing one, or a newly created one.</returns>
        Resource GetResource(string name, bool deleteOnSuccess = false, string group = null, string @extension = "bin");
        
        /// <summary>
        /// Adds an URI as a resource. No file copying will be done.
        /// </summary>
        /// <param name="group">The resource group</param>
        /// <param name="name">The resource name</param>
        /// <param name="uri">The uri to add</param>
        void SetResourceUri(string group, string name, Uri uri);
        
        /// <summary>
        /// Gives the base file name that the resources of this container are stored under, without
        /// any extension.
        /// </summary>
        string GetFilenameWithoutExtension();
        
        /// <summary>
        /// Serializes the container, its resources included, so that a log entry can be sent or
        /// stored as JSON.
        /// </summary>
        string ToJson();
    }
}
