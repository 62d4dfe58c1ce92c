using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Interfaces;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Loads protocol definitions and models, and parses text into elements.
    /// </summary>
    public interface IParser : IDisposable
    {
        event EventHandler<string> ModelNotFound;
        event EventHandler<string> ParseFailed;
        event EventHandler<string> ParseWarning;
        event EventHandler<string> ParseCompleted;
        event EventHandler<string> RalretraDefinitionFileLoaded;
        event EventHandler<RalretraModel> ModelLoaded;

        /// <summary>
        /// The currently loaded model. It might not have been typed into the device, as the header has to be matched
        /// with the model on the device for it to be considered 'the active' model.
        /// </summary>
        RalretraModel LoadedModel { get; }
        
        /// <summary>
        /// These three properties are kept only for existing callers, and LoadedModel holds the
        /// same data.
        /// </summary>
        [Obsolete("Use LoadedModel instead")]
        RalretraHeader Header { get; }
        
        [Obsolete("Use LoadedModel instead")]
        IEnumerable<RalretraElement> RalretraElements { get; }
        
        [Obsolete("Use LoadedModel instead")]
        IEnumerable<RalretraTypeElement> RalretraTypeElements { get; }
        /// <summary>
        /// True once a model is loaded, which is needed before parsing.
        /// </summary>
        bool IsLoaded { get; }
        
        /// <summary>
        /// Names the definition that is used when no other definition is specified.
        /// </summary>
        string DefaultRalretraDefinition { get; set; }
        string LoadedRalretraDefinition { get; }

        /// <summary>
        /// Gets the specified model, only if it has been successfully loaded by the parser.
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns>The loaded model, or null of no such model has been loaded</returns>
        RalretraModel GetModel(string modelName);
        
        /// <summary>
        /// Sets the active model without reloading it.
        /// </summary>
        /// <param name="model">The model to set as active, which must already has been loaded</param>
        void SetActiveModel(RalretraModel model);

        /// <summary>
        /// Loads the model with the specified name and returns it.
        /// </summary>
        /// <param name="version">The protocol version to load, or '2.xx' to use the remote version or 'default' to use the embedded version</param>
        /// <param name="cancel">The token to cancel the loading</param>
        /// <returns>The loaded model, or null if time has expired or cancellation was requested.</returns>
        Task<RalretraModel> LoadModelAsync(string version, CancellationToken cancel);

        /// <summary>
        /// Checks whether message is valid for model, and also checks its parameters when
        /// validateParameters is true.
        /// </summary>
        bool CanExecute(string message, RalretraModel model, bool validateParameters = false);
        
        /// <summary>
        /// Parses text using the given model and tags the result with linkId, so the response can
        /// be routed.
        /// </summary>
        RalretraElement StringToRalretraElement(string text, RalretraModel model, uint linkId);
        
        /// <summary>
        /// Loads a definition file and returns false if it fails.
        /// </summary>
        bool LoadRalretraDefinitionFromFile(string fileName);
        
        /// <summary>
        /// Builds a model from a JSON body under the given version name.
        /// </summary>
        RalretraModel LoadModelFromJson(string version, string body);
        
        /// <summary>
        /// Compares the two inputs, or a hash of the definition, against the one we currently have loaded.
        /// </summary>
        /// <param name="definitionJson">The new definition</param>
        void LoadRalretraDefinition(string definitionJson);
        
        /// <summary>
        /// Loads user-defined definitions into the parser.
        /// </summary>
        void LoadUserDefinedDefinitions();
        /// <summary>
        /// Unloads the loaded definitions and models.
        /// </summary>
        void Clear();
    }
}
