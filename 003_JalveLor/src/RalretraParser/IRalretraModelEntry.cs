using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// All is the base used for almost all static entities defined in a model. It's
    /// cloned and added to all instances of ONE actual entry defined in a model definition.
    ///
    /// For example the WriteBackOut request contains the ability to change/set 10 different properties in the
    /// same call, meaning all instances of these properties (dimension, name, value, nodeId) are created as individual
    /// instance members of this interface.
    ///
    /// This is why we must retain the knowledge of which group they belong to, because this is
    /// also what defines the entry name when it's spoken of its fully qualified name.
    /// </summary>
    public interface IRalretraModelEntry
    {
        /// <summary>
        /// The name of the service it belongs to. Equals: "5.16.family". Value is also what's
        /// set as FamilyAndName.
        /// </summary>
        string Family { get; }
        
        /// <summary>
        /// Used to refine the search, typically misc stuff and stuff that will not be
        /// in the official documentation.
        ///
        /// For example you can search for all writeBackAction that are only applicable
        /// to nodes of type '1', for example:
        ///
        /// <code>writeBackAction.Where(x => x.Tags.Contains("t:1"))</code>
        /// </summary>
        List<string> Tags { get; }

        /// <summary>
        /// Used to store protocol stuff, as this model is also used for the DeviceDiscovery request and response.
        /// </summary>
        Dictionary<string, string> Protocol { get; }

        /// <summary>
        /// The 'name' of the spec. Unique for its service and source.
        /// Equals: "5.16.subsystemList"
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Entries, or instances of this entry, defined as outparameters, if any.
        /// </summary>
        Dictionary<string, RalretraArgument> OutParameters { get; }

        /// <summary>
        /// Just simply joins the family and name so we can look up by that later.
        /// Equals: $"\"{Family}\".\"{Name}\""
        /// </summary>
        string FamilyAndName { get; }
    }
}
