using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Protocols.Seltedor;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.AlleZo;
using JalveLor.RalretraParser.Json;
using JalveLor.RalretraSync;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Holds the loaded interface models. It parses definition JSON into models, keeps them in an
    /// in-memory cache keyed by version, and turns command text such as "system.reset(reset:2)"
    /// into cloned elements with typed argument values.
    /// </summary>
    public class Parser : IParser, IDisposable
    {
        private readonly IReadOnlyCollection<string> _ralretraModelSectionFilter;

        /// <summary>
        /// A cache of all loaded models.
        /// A model is typically 300k of data so with hundreds of models we have to watch
        /// the memory consumption.
        /// </summary>
        private readonly Dictionary<string, RalretraModel> _modelCache;
        private readonly NLog.Logger _logger;
        
        /// <summary>
        /// RALRETRA Models and type are saved as json files, this way it can be managed through templates
        /// and other systems that can produce json.
        /// </summary>
        private readonly RalretraModelFileCache _modelFileCache;

        private readonly JsonSerializerOptions _serializerOptions;

        private CancellationTokenSource _closeParser;
        private bool _isDisposed;
        private bool _modelCacheEnabled = true;

        public Parser(RalretraModelFileCache modelFileCache = null, IReadOnlyCollection<string> ralretraModelSectionFilter = null)
        {            
            // An empty filter means whole models are fetched from the bucket, and a non-empty one
            // asks for only the listed sections.
            _ralretraModelSectionFilter = ralretraModelSectionFilter ?? new List<string>();
            _modelCache = new Dictionary<string, RalretraModel>();
            LoadedModel = RalretraModel.Empty;
            _logger = LogManager.GetCurrentClassLogger();
            _closeParser = new CancellationTokenSource();

            _serializerOptions = new JsonSerializerOptions
            {
                AllowTrailingCommas = true
            };
            // Without an injected cache, model files are read from and saved to the RalretraDefinitions
            // folder under the application data folder.
            _modelFileCache = modelFileCache ?? new RalretraModelFileCache(RalretraDefinitionsFolder);            

            ModelDictionary = new RalretraModelDictionary(_modelFileCache);
        }

        /// <summary>
        /// Float arguments are always parsed with "." as the decimal separator, whatever the
        /// current culture is, so "-1.5" reads the same on every machine.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo _numberFormatInfo = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
        };
        
        /// <summary>
        /// Fires on parsing failed. 
        /// </summary>
        public event EventHandler<string> ParseFailed;
        /// <summary>
        /// This event is unused and will not be sent.
        /// </summary>
        [Obsolete("This event is unused and will not be sent")]
        public event EventHandler<string> ParseWarning;       
        /// <summary>
        /// Fires when a model has been loaded sucessfully. 
        /// </summary>
        public event EventHandler<RalretraModel> ModelLoaded;
        /// <summary>
        /// Fires when parsing is completed sucessfully. 
        /// </summary>
        public event EventHandler<string> ParseCompleted;
        public event EventHandler<string> RalretraDefinitionFileLoaded;
        public event EventHandler<string> ModelNotFound;
        public static string RalretraDefinitionsFolder => DirectoryHelper.GetApplicationDataFolder() + "/RalretraDefinitions";
        public RalretraModelDictionary ModelDictionary { get; }
        public IRalretraModelFileCache FileCache => _modelFileCache;
        
        /// <summary>
        /// Return the current used ralretra definition file and associated header as set in 
        /// the first ralretra definition file, default null if none is found. 
        /// </summary>        
        [Obsolete("Use LoadedModel instead")]
        public RalretraHeader Header => LoadedModel?.Header;

        [Obsolete("Use LoadedModel instead")]
        public IEnumerable<RalretraElement> RalretraElements => LoadedModel?.Elements;

        [Obsolete("Use LoadedModel instead")]
        public IEnumerable<RalretraTypeElement> RalretraTypeElements => LoadedModel?.Types;

        /// <summary>
        /// Returns true if the current loaded ralretra definition was loaded and parsed without failures. 
        /// </summary>
        public bool IsLoaded { get; set; }
        
        /// <summary>
        /// Expands the full path of the latest or default used ralretra definition file.
        /// </summary>
        public string DefaultRalretraDefinition { get; set; }

        /// <summary>
        /// Name of the latest loaded ralretra definition.
        /// </summary>
        public string LoadedRalretraDefinition { get; private set; }

        /// <summary>
        /// The currently loaded ralretra model.
        ///
        /// May be any variant of model(robot, device, etc) and configuration(standard, dev, generic).
        ///
        /// NOTE: This field is not readonly because property change events will mutate this value, or will
        /// be set to null upon destruction.
        /// </summary>
        public RalretraModel LoadedModel { get; private set; }

        public async Task<DownloadResult> DownloadAllReleasedAndVerificationRalretraDefinitionFilesAsync(
            UserProfile user, Action<int> progress, int timeout, CancellationToken cancel)
        {
           return await ModelDictionary.DownloadAllReleasedAndVerificationRalretraDefinitionFilesAsync(user, progress, timeout, cancel);            
        }

        public async Task<DownloadResult> DownloadRalretraDefinitionFilesAsync(DateTime startTime, DateTime endTime, Action<int> progress, int timeout, CancellationToken cancel)
        {
            return await ModelDictionary.DownloadRalretraDefinitionFilesAsync(RalretraDefinitionsFolder, startTime, endTime, progress, timeout, cancel);
        }

        /// <summary>
        /// Resets the cancellation token.
        /// </summary>
        /// <param name="modelLookupTimeout"></param>
        public void Initialize(int modelLookupTimeout = 5000)
        {
            // Cancels lookups still running on the old token before replacing it, so the new token
            // starts with no pending work.
            if (_closeParser != null && !_closeParser.IsCancellationRequested)
            {
                _closeParser.Cancel();
            }

            _closeParser = new CancellationTokenSource();
        }        
        
        public void SetModelCacheEnabled(bool enabled)
        {            
            _modelCacheEnabled = enabled;
        }

        /// <summary>
        /// Check to see if an element is in the loaded RALRETRA elements.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="validateArguments">Validate all arguments</param>
        /// <returns>True if element is available for execute</returns>
        public bool CanExecute(string message, RalretraModel model, bool validateArguments = false)
        {
            if (validateArguments)
            {
                // Full validation runs the complete conversion, so unknown arguments, a wrong
                // argument count or values that fail to convert all make this return false.
                return !(StringToRalretraElement(message, model, 0u) is NoRalretraElement);
            }

            // Throw away the brackets 
            var lpos = message.IndexOf("(", StringComparison.Ordinal);
            // A value of -1 means there is no argument list, and 0 means the text starts with "("
            // and so has no family or command.
            if (lpos <= 0)
            {
                return false;
            }

            var familyAndCommand = message.Substring(0, lpos).Trim().ToLower();
            // Matches on family and command only and ignores the arguments. Events are not
            // searched here, unlike in StringToRalretraElement.
            return model.Elements.Any(e => e.FamilyAndCommand.ToLower() == familyAndCommand);
        }

        /// <summary>
        /// Converts an input element name and argument list to a RalretraElement, based on
        /// the current configured RalretraElement model.
        /// Example "device.deviceinfo", returns a RalretraElement corresponding
        /// to the element definition found in the loaded ralretra definition file.
        /// </summary>
        /// <param name="text">String input </param>
        /// <param name="model">Model to use during creation. Uses the default model if null and one is registered.</param>
        /// <returns>A clone of the found element. Should NOT be cached.</returns>
        public RalretraElement StringToRalretraElement(string text, RalretraModel model, uint linkId)
        {
            // Empty text yields NoRalretraElement rather than null, so callers can type-test the result
            // without a null check.
            if (text.Length == 0)
            {
                return new NoRalretraElement();
            }

            // A null model falls back to the loaded model, which is itself null after Clear or
            // Dispose.
            var parsingModel = model ?? LoadedModel;

            if (parsingModel == null)
            {
                _logger?.Error($"Failed to convert {text} into a element, selected model was null");
                return new NoRalretraElement();
            }

            // elements on the format system.reset(reset:2)
            char[] seps = { '.', '(', ')', ',' };
            // Splitting on '.', '(', ')' and ',' gives the family first and the command second,
            // for example "system.reset(reset:2)" gives "system", "reset", "reset:2". Fewer than
            // two parts means there is no command.
            var familyAndArgs = text.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            if (familyAndArgs.Length < 2) {
                return new NoRalretraElement();
            }
                
            var family = familyAndArgs[0].Trim();
            var command = familyAndArgs[1].Trim();

            // The match ignores case and uses the current culture. Methods are searched before
            // events, so a method wins when both share a family and command.
            var element = parsingModel.Elements
                                .FirstOrDefault(e => string.Equals(e.Command, command, StringComparison.CurrentCultureIgnoreCase) &&
                                                     string.Equals(e.Family, family, StringComparison.CurrentCultureIgnoreCase))
                          ??
                          // Elements doesn't contain events, so check the event collection.
                          parsingModel.Events.FirstOrDefault(e => string.Equals(e.Command, command, StringComparison.CurrentCultureIgnoreCase) &&
                                                                  string.Equals(e.Family, family, StringComparison.CurrentCultureIgnoreCase));
            if (element == null)
            {
                return new NoRalretraElement();   
            }

            // Argument values are written into the element, so the clone keeps the model's shared
            // definition unchanged between calls.
            element = element.CloneElement();
            try
            {
                // If element is valid then parse arguments                
                var argsString = text.Remove(0, familyAndArgs[0].Length + familyAndArgs[1].Length + 1);
                AddArgumentsToRalretraElement(argsString, element);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                // ParseFailed has already been raised with the reason, so the returned element is
                // marked silent.
                return new NoRalretraElement { Silent = true };
            }

            element.LinkId = linkId;
            return element;
        }        

        /// <summary>
        /// Loads a RALRETRA definition file and selects the ralretra model parser for parsing. 
        /// </summary>
        /// <param name="versionString">Version - URI path in ralretra-definitions container</param>
        /// <returns>True if succeded</returns> 
        public bool LoadRalretraDefinitionFromVersion(string versionString, int timeout)
        {
            try
            {
                if (string.IsNullOrEmpty(versionString))
                {
                    return false;
                }

                // Resolving the version to a file can be cut short by Initialize or Dispose
                // through the parser's token.
                string fileName = ModelDictionary.ResolveFilename(versionString, RalretraDefinitionsFolder, timeout, _closeParser.Token);
                
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }

                if (!File.Exists(fileName))
                {
                    return false;
                }

                using (var stream = File.OpenRead(fileName))
                {
                    if (LoadRalretraDefinition(versionString, stream) == null)
                    {
                        return false;
                    }
                    FireRalretraDefinitionFileLoaded($"RALRETRA defintion file loaded: {fileName}");
                }
            }
            catch (Exception e)
            {
                FireParseFailed(e.Message);
                _logger?.Error(e);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Loads a RALRETRA definition file and selects the ralretra model parser for parsing. 
        /// </summary>
        /// <param name="fileName">Expanded filename including path</param>
        /// <returns>True if succeded</returns> 
        public bool LoadRalretraDefinitionFromFile(string fileName)
        {
            try
            {              
                if (string.IsNullOrEmpty(fileName))
                {
                    return false;
                }

                if (!File.Exists(fileName))
                {
                    return false;
                }
                
                using (var stream = File.OpenRead(fileName))
                {
                    if (LoadRalretraDefinition(fileName, stream) == null)
                    {
                        return false;
                    }
                    FireRalretraDefinitionFileLoaded($"RALRETRA definition file loaded: {fileName}");
                }
            }
            catch (Exception e)
            {
                FireParseFailed(e.Message);
                _logger?.Error(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads RALRETRA definitions based on json text as input. Pre-evaluates length of attributes.
        /// This method fires ParseCompleted and ParseFailed events correspondingly.
        /// </summary>
        /// <param name="version">A unique identifier for this model</param>
        /// <param name="definitionJson">RALRETRA definition in Json text</param>
        public void LoadRalretraDefinition(string version, string definitionJson)
        {
            try
            {
                // Clearing first means a failed parse leaves no model loaded and IsLoaded false,
                // rather than the previous model.
                Clear();
                LoadedModel = AddModel(version, definitionJson);
                IsLoaded = true;
            }
            catch (Exception e)
            {
                FireParseFailed(e.Message);
                _logger?.Error(e);
            }
        }        

        /// <summary>
        /// Loads RALRETRA definitions based on json text as input. Pre-evaluates length of attributes.
        /// This method fires ParseCompleted and ParseFailed events correspondingly. 
        /// </summary>
        /// <param name="version">A unique identifier for this model</param>
        /// <param name="definitionJsonStream">RALRETRA definition in Json text as stream</param>        
        public RalretraModel LoadRalretraDefinition(string version, Stream definitionJsonStream)
        {
            try
            {
                // Clearing first means a failed parse leaves no model loaded, and null is
                // returned.
                Clear();
                var definitionJson = JsonSerializer.Deserialize<RalretraModelJson>(definitionJsonStream, _serializerOptions);

                var model = ParseAndAddModel(version, definitionJson);
                LoadedModel = model;
                IsLoaded = true;
                return model;
            }
            catch (Exception e)
            {
                FireParseFailed(e.Message);
                _logger?.Error(e);
                return null;
            }
        }        

        /// <summary>
        /// Loads the default user defined model
        /// </summary>
        public void LoadRalretraDefinition(string definitionJson)
        {
            // The model is cached under the empty string as its version.
            LoadRalretraDefinition(string.Empty, definitionJson);
        }
        
        /// <summary>
        /// Loads the default user defined model
        /// </summary>
        public void LoadUserDefinedDefinitions()
        {
            LoadRalretraDefinitionFromFile(DefaultRalretraDefinition);
        }

        /// <summary>
        /// Resets the parser by unloading the currently loaded model.
        /// </summary>
        public void Clear()
        {
            IsLoaded = false;            
            LoadedModel = null;
        }

        /// <summary>
        /// Selects a model as active, either a new model or one already in cached in memory.
        /// Typically you'll want to call CacheFromJson before you use this  method to set a new active model.
        /// </summary>
        /// <param name="model"></param>
        public void SetActiveModel(RalretraModel model)
        {
            if (model == null)
            {
                _logger?.Error("SetActiveModel failed, argument model was null");
                _logger?.Info("Using default model.");
                return;
            }
            
            // Cache the model or update a exisiting one that has the same version, if it isn't the same
            _logger?.Info($"Parser.SetActiveModel({model.Version})");

            if (_modelCacheEnabled)
            {
                // Only one model is kept per version. A different instance with the same version
                // replaces the cached one.
                if (!_modelCache.ContainsKey(model.Version))
                {
                    _modelCache.Add(model.Version, model);
                }
                else if (!_modelCache[model.Version].Equals(model))
                {
                    _modelCache[model.Version] = model;
                }
            }

            // The model becomes active and ModelLoaded fires even when caching is off.
            LoadedModel = model;
            FireModelLoaded(model);
        }

        /// <summary>
        /// Creates a model from json text and adds it to the internal cache of models.
        /// If a model with the same version already exists it returns the one from the cache.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public RalretraModel LoadModelFromJson(string version, string body)
        {
            // A cached version is returned as it is, and the supplied JSON body is ignored.
            if (_modelCacheEnabled && _modelCache.ContainsKey(version))
            {
                return _modelCache[version];
            }

            return AddModel(version, body);
        }

        /// <summary>
        /// Check if a certain version model is cached
        ///
        /// This only checks the local directory for a file that is named like the specified version:
        /// "{version}.json"
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool ModelIsInFileCache(string version)
        {
            return _modelFileCache.FileIsInCache(version);
        }

        /// <summary>
        /// Loads the model for a version.
        ///
        /// This uses three steps:
        /// * Check if the model is already loaded in an internal cache
        /// * Check if we have the file in a local directory (FileCacheDirectory)
        /// * Download it from Bucket and save it in the local directory
        /// </summary>
        /// <returns>The RalretraModel, an empty model if the version string is empty, or null if not found; this also stores the model in an internal cache</returns>
        public virtual async Task<RalretraModel> LoadModelAsync(string version, CancellationToken cancel)
        {
            // A blank version gives RalretraModel.Empty rather than null. Null is kept to mean "not
            // found or failed".
            if (string.IsNullOrWhiteSpace(version))
            {
                return RalretraModel.Empty;
            }

            // return an existing model
            if (_modelCacheEnabled && _modelCache.TryGetValue(version, out var preloadModel))
            {
                return preloadModel;                
            }

            try
            {
                // Load from disk or Bucket
                System.IO.Stream content = _modelFileCache.GetModelStream(version);
                if (content != null)
                {
                    // Apparently we already have the file on disk, let's merge it with the model storage
                    var modelJson = JsonSerializer.Deserialize<RalretraModelJson>(content, _serializerOptions);
                    return ParseAndAddModel(version, modelJson);
                }

                System.IO.Stream responseStream;
                // A section filter asks the bucket for only those sections, so the cached model
                // holds only part of the definition.
                if (_ralretraModelSectionFilter.Count > 0)
                {
                    responseStream = await RalretraBucket.ResolvePartialModelStreamAsync(
                        RalretraDefinitionParameter.FileName, version, _ralretraModelSectionFilter, cancel);
                }
                else
                {
                    responseStream = await RalretraBucket.ResolveModelStreamAsync(RalretraDefinitionParameter.FileName, version, cancel);
                }

                if (responseStream != null)
                {
                    // The bucket response wraps the model definition in a Body property, unlike
                    // the plain files on disk.
                    var modelJsonResponse = JsonSerializer.Deserialize<RalretraModelJsonApiResponse>(responseStream, _serializerOptions);
                    _modelFileCache.SaveToDisk(responseStream);
                    return ParseAndAddModel(version, modelJsonResponse.Body);
                }

                _logger.Error($"Could not find model {version}, neither on disk or in cloud");
                // No such model seems to exist
                
                return null;
            }
            catch (Exception e)
            {
                _logger.Error($"An exception was thrown while pre-loading model {version}");
                _logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Creates a ralretra model on formatted json, returns a ralretra model.
        ///
        /// Throws if ralretraJsonModel is null
        /// </summary>
        internal RalretraModel ParseRalretraModelJsonObject(string version, RalretraModelJson ralretraJsonModel)
        {
            if (ralretraJsonModel == null)
            {
                throw new ArgumentNullException(nameof(ralretraJsonModel));
            }

            var parsedModel = new RalretraModel(version);

            // The JSON must already be deserialized. ParseToExistingModel throws on null and
            // raises ParseFailed on JsonException.
            ParseToExistingModel(parsedModel, ralretraJsonModel);

            return parsedModel;
        }        

        /// <summary>
        /// Walks the cache of models and returns the one asked for.
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns>A ralretra model, or null</returns>
        public RalretraModel GetModel(string modelName)
        {
            // Returns null whenever caching is off, even for versions that were loaded earlier.
            return _modelCacheEnabled && _modelCache.TryGetValue(modelName, out var model) ? model : null;
        }

        /// <summary>
        /// Releases all loaded models, the cancellation token and the file cache.
        /// </summary>
        public void Dispose()
        {
            // Dispose may be called more than once. Later calls do nothing.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            IsLoaded = false;
            LoadedModel?.Clear();
            LoadedModel = null;
            LoadedRalretraDefinition = null;

            if (_closeParser != null && !_closeParser.IsCancellationRequested)
            {
                _closeParser.Cancel();
            }

            _closeParser?.Dispose();
            _closeParser = null;

            // Each cached model is cleared before the dictionary is emptied, so any reference held
            // elsewhere to those models also loses its content.
            foreach (var cachedModel in _modelCache)
            {
                cachedModel.Value.Clear();
            }

            _modelCache.Clear();
            _modelFileCache.Dispose();
        }

        /// <summary>
        /// Fires RalretraDefinitionFileLoaded event 
        /// </summary>
        /// <param name="e">Message describing the loaded ralretra definition file.</param>
        protected virtual void FireRalretraDefinitionFileLoaded(string e)
        {
            RalretraDefinitionFileLoaded?.Invoke(this, e);
        }
        
        /// <summary>
        /// Fires ModelLoaded event 
        /// </summary>
        /// <param name="e">Optional Ralretra model reference. This can be used to lookup newely loaded model messages.</param>
        protected virtual void FireModelLoaded(RalretraModel e)
        {
            ModelLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// Replaces the unicode minus sign (−) with the common minus sign (-) in the input string
        /// </summary>
        private static string NormalizeNegativeSigns(string input)
        {
            // The Convert number methods do not accept U+2212 as a sign, so it is mapped to '-'
            // before signed and float values are parsed.
            return input.Replace('−', '-');
        }

        /// <summary>
        /// Create RalretraElement based on Json input
        /// </summary>
        /// <param name="jsonRalretraElement"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        private static RalretraElement CreateRalretraElement(RalretraElementJson jsonRalretraElement, RalretraTypeElementDictionary types, Func<string, RalretraLoginLevel> loginLevelGenerator)
        {
            // The JSON MaxResponseTime becomes the element's MinimumTimeout. Timeout is only
            // overwritten when the JSON gives one.
            var ralretraElement = new RalretraElement
            {
                Command = jsonRalretraElement.Command,
                Family = jsonRalretraElement.Family,
                MinimumTimeout = jsonRalretraElement.MaxResponseTime,
                Description = jsonRalretraElement.Description,
                EncodeAsType = RalretraElementType.Request
            };

            if (jsonRalretraElement.Timeout != null)
            {
                ralretraElement.Timeout = jsonRalretraElement.Timeout.Value;
            }

            if (jsonRalretraElement.InParams != null)
            {
                foreach (var jsonRalretraArgument in jsonRalretraElement.InParams)
                {
                    // Parameter names are dictionary keys. A duplicate name in the JSON throws
                    // while the element is being built.
                    ralretraElement.InParameters.Add(jsonRalretraArgument.Name, CreateRalretraArgument(jsonRalretraArgument, types));
                }
            }

            if (jsonRalretraElement.OutParams != null)
            {
                foreach (var jsonRalretraArgument in jsonRalretraElement.OutParams)
                {
                    ralretraElement.OutParameters.Add(jsonRalretraArgument.Name, CreateRalretraArgument(jsonRalretraArgument, types));
                }
            }

            if (jsonRalretraElement.LoginLevels != null && jsonRalretraElement.LoginLevels.Length > 0)
            {
                // Login level names are resolved through the model, so every element refers to the
                // model's own login level objects.
                ralretraElement.LoginLevels = jsonRalretraElement.LoginLevels.Select(loginLevelGenerator).ToList();
            }

            if (jsonRalretraElement.Protocol != null)
            {
                ralretraElement.Protocol = jsonRalretraElement.Protocol.ToDictionary(p => p.Key, p => p.Value);
            }

            if (jsonRalretraElement.Tags != null)
            {
                ralretraElement.Tags = jsonRalretraElement.Tags.ToList();
            }

            return ralretraElement;
        }

        /// <summary>
        /// Create RalretraEvent based on Json input
        /// </summary>        
        /// <param name="jsonRalretraEvent"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        private static RalretraElement CreateRalretraElement(RalretraEventJson jsonRalretraEvent, RalretraTypeElementDictionary types)
        {
            // Events keep their name in Command so they can be looked up by family and command the
            // same way as methods. Their parameters all go to OutParameters.
            var ralretraEvent = new RalretraElement
            {
                Command = jsonRalretraEvent.Name,
                Family = jsonRalretraEvent.Family,
                Description = jsonRalretraEvent.Description,
                EncodeAsType = RalretraElementType.Event,
                Tags = jsonRalretraEvent.Tags?.ToList() ?? new List<string>(),
            };            

            if (jsonRalretraEvent.Timeout != null)
            {
                ralretraEvent.Timeout = jsonRalretraEvent.Timeout.Value;
            }

            if (jsonRalretraEvent.Params != null)
            {
                foreach (var jsonRalretraArgument in jsonRalretraEvent.Params)
                {
                    ralretraEvent.OutParameters.Add(jsonRalretraArgument.Name, CreateRalretraArgument(jsonRalretraArgument, types));
                }
            }

            if (jsonRalretraEvent.Protocol != null)
            {
                ralretraEvent.Protocol = jsonRalretraEvent.Protocol.ToDictionary(p => p.Key, p => p.Value);
            }

            return ralretraEvent;
        }

        /// <summary>
        /// Populates argument instance with data by input a JSON based argument instance. 
        /// </summary>
        /// <param name="jsonRalretraArgument">JSON based element</param>
        /// <param name="types">List of type references</param>        
        /// <returns>A RALRETRA argument instance</returns>
        private static RalretraArgument CreateRalretraArgument(ParameterJson jsonRalretraArgument, RalretraTypeElementDictionary types)
        {
            // The argument's type is looked up by name in the types already parsed for this model,
            // so types must be loaded before methods and events.
            var ralretraType = types.LookupRalretraType(jsonRalretraArgument.Type);

            var ralretraArgument = new RalretraArgument
            {
                Type = ralretraType,
                Name = jsonRalretraArgument.Name,
                Length = jsonRalretraArgument.Length ?? 0,
                Tags = jsonRalretraArgument.Tags?.ToList() ?? new List<string>(),
            };

            // Back-link from the type to the argument that owns it.
            ralretraArgument.Type.ParentArgument = ralretraArgument;
            return ralretraArgument;
        }

        /// <summary>
        /// Takes a Json based RALRETRA model as input and parses the content to a model RALRETRA model definition. 
        /// </summary>
        /// <param name="outputModel">An already deserialized RalretraModelJson</param>
        /// <param name="ralretraJsonModel"></param>
        private void ParseToExistingModel(RalretraModel outputModel, RalretraModelJson ralretraJsonModel)
        {
            if (ralretraJsonModel == null)
            {
                throw new ArgumentNullException(nameof(ralretraJsonModel));
            }

            // Only JsonException is caught here. Other exceptions escape to the caller before
            // ParseCompleted fires.
            try
            {
                // Populate model header
                if (ralretraJsonModel.Header != null)
                {
                    outputModel.Header.Version = ralretraJsonModel.Header.Version;
                    outputModel.Header.Created = ralretraJsonModel.Header.Created;
                    outputModel.Header.ProtocolItems = ralretraJsonModel.Header.ProtocolItems;
                    outputModel.Header.ProtocolName = ralretraJsonModel.Header.ProtocolName;
                    outputModel.Header.Schema = ralretraJsonModel.Header.Schema;
                }

                // Populate ralretra elements by iterative look. Populate lookups.
                if (ralretraJsonModel.Types != null)
                {
                    // Types are added first because methods, events and attribute lists all
                    // resolve their types from this dictionary.
                    foreach (var jsonRalretraType in ralretraJsonModel.Types)
                    {
                        // but we also want to add the parent (key) to the child, here we do it, or else we loose it...
                        outputModel.TypesDictionary.Add(RalretraTypeElement.FromJsonObject(jsonRalretraType, outputModel.TypesDictionary));
                    }
                }

                if (ralretraJsonModel.Methods != null)
                {
                    foreach (var jsonRalretraElement in ralretraJsonModel.Methods)
                    {
                        var ralretraElement = CreateRalretraElement(jsonRalretraElement, outputModel.TypesDictionary, outputModel.GetOrCreateLoginLevel);
                        outputModel.Elements.Add(ralretraElement);
                    }
                }

                if (ralretraJsonModel.Events != null)
                {                    
                    foreach (var jsonRalretraEvent in ralretraJsonModel.Events)
                    {
                        var ralretraEvent = CreateRalretraElement(jsonRalretraEvent, outputModel.TypesDictionary);
                        outputModel.Events.Add(ralretraEvent);
                    }
                }
                
                // attribute lists have to be parsed before the attributes
                if (ralretraJsonModel.ListsV2 is { Length: > 0 })
                {
                    foreach (var jsonRalretraAttributeListV2 in ralretraJsonModel.ListsV2)
                    {
                        var list = jsonRalretraAttributeListV2.ConvertToV1();

                        if (!outputModel.TypesDictionary.TryGetValue(jsonRalretraAttributeListV2.Key.TypeName, out var ralretraTypeElement))
                        {
                            _logger.Warn($"Could not find type \"{list.IndexParam.TypeName}\", referenced by \"{list.Family}/{list.Name}\"");
                            continue;
                        }

                        list.IndexParam.Type = ralretraTypeElement;

                        outputModel.AttributeLists.Add(list);
                    }
                }
                else if (ralretraJsonModel.AttributeLists != null)
                {
                    foreach (var jsonRalretraAttributeList in ralretraJsonModel.AttributeLists)
                    {
                        if (!outputModel.TypesDictionary.TryGetValue(jsonRalretraAttributeList.IndexParam.TypeName, out var ralretraTypeElement))
                        {
                            _logger.Warn($"Could not find type \"{jsonRalretraAttributeList.IndexParam.TypeName}\", referenced by \"{jsonRalretraAttributeList.Family}/{jsonRalretraAttributeList.Name}\"");
                            continue;
                        }

                        jsonRalretraAttributeList.IndexParam.Type = ralretraTypeElement;

                        outputModel.AttributeLists.Add(jsonRalretraAttributeList);
                    }
                }
                
                // The format is chosen from the first V2 attribute only. If that one has no
                // Operations, the V1 Attributes section is used even when AttributesV2 is present.
                var useAttributesV2Format = false;

                if (ralretraJsonModel.AttributesV2 is {Length: > 0})
                {
                    useAttributesV2Format = ralretraJsonModel.AttributesV2.First().Operations != null;                    
                }
                
                if (useAttributesV2Format)
                {
                    this.PopulateNewAttributesV2(outputModel, ralretraJsonModel.AttributesV2);
                }
                else if (ralretraJsonModel.Attributes != null)
                {
                    foreach (var attributeJson in ralretraJsonModel.Attributes)
                    {
                        // This is to reuse code as much as possible t avoid regression during the refactoring to V2 properties
                        var ralretraAttributeType = new RalretraAttributeType
                        {
                            Kind = RalretraAttribute.StringToAttributeKind(attributeJson.Type.Kind),
                        };
                        
                        var isRawOnly = attributeJson.Protocol?.RawOnly ?? false;
                        var ralretraAttribute = isRawOnly ? (RalretraAttribute) new RawRalretraAttribute() : new RalretraAttribute();
                        
                        // A V1 attribute with no family uses its own name as the family.
                        ralretraAttribute.Family = attributeJson.Family ?? attributeJson.Name;
                        ralretraAttribute.Name = attributeJson.Name;
                        ralretraAttribute.Description = attributeJson.Description;
                        ralretraAttribute.Set = attributeJson.Set;
                        ralretraAttribute.Get = attributeJson.Get;
                        ralretraAttribute.Protocol = attributeJson.Protocol ?? new RalretraAttributeProtocol();
                        ralretraAttribute.Type = ralretraAttributeType;
                        ralretraAttribute.Params = attributeJson.Params?.ToList() ?? new List<string>();
                        ralretraAttribute.ParamIndex = attributeJson.ParamIndex ?? "";
                        
                        // Populate Parameters and IndexParameter if attribute reference an element
                        UpdateParametersAndIndex(ralretraAttribute, outputModel.ElementsDictionary);

                        // An explicit list is looked up within the attribute's own family. Without
                        // one, the V2 section is checked for a list given to the same attribute.
                        if (attributeJson.List != null)
                        {
                            var modelAttributeList = outputModel.AttributeLists.FirstOrDefault(al => al.Family == ralretraAttribute.Family && al.Name == attributeJson.List);

                            if (modelAttributeList != null)
                            {
                                ralretraAttribute.List = modelAttributeList;
                            }
                            else
                            {                                
                                _logger.Error($"Could not find list called: {ralretraAttribute.Family}.{attributeJson.List}");
                            }
                        }
                        else
                        {
                            UpdateAttributeV1ListFromV2Workaround(ralretraAttribute, outputModel.AttributeLists, ralretraJsonModel.AttributesV2);
                        }

                        outputModel.Attributes.Add(ralretraAttribute);                        
                    }
                }

                if (ralretraJsonModel.Actions != null)
                {
                    foreach (var jsonRalretraAction in ralretraJsonModel.Actions)
                    {
                        outputModel.Actions.Add(jsonRalretraAction);
                    }                    
                }

                if (ralretraJsonModel.Documentations != null)
                {
                    foreach (var jsonRalretraDocumentation in ralretraJsonModel.Documentations)
                    {                        
                        outputModel.Documentations.Add(jsonRalretraDocumentation);
                    }
                }

                if (ralretraJsonModel.StateMachines != null)
                {
                    foreach (var jsonRalretraStateMachine in ralretraJsonModel.StateMachines)
                    {
                        outputModel.StateMachines.Add(jsonRalretraStateMachine);
                    }
                }

                if (ralretraJsonModel.LogStrings != null)
                {
                    foreach (var jsonRalretraLogString in ralretraJsonModel.LogStrings)
                    {
                        outputModel.LogStrings.Add(jsonRalretraLogString.Id, new RalretraLogFormat(jsonRalretraLogString.Text));
                    }
                }                
                
                // Runs after all elements and events are added, so the lookup covers the complete
                // model.
                outputModel.GenerateElementHashMap();
            }
            catch (JsonException e) // for System.Text.Json
            {
                FireParseFailed(e.Message);
                _logger.Error(e);
            }

            // Fires even when a JsonException was caught above, so ParseCompleted can follow
            // ParseFailed for the same model.
            FireParseCompleted(outputModel.Version);
        }

        private void FireParseFailed(string value)
        {
            ParseFailed?.Invoke(this, value);
        }

        private void PopulateNewAttributesV2(RalretraModel ralretraModel, IEnumerable<RalretraAttributeJsonV2> attributeJsonItems)
        {
            foreach (var intermediateAttribute in attributeJsonItems)
            {
                var isRawOnly = intermediateAttribute.Protocol?.RawOnly ?? false;
                var ralretraAttribute = isRawOnly ? (RalretraAttribute) new RawRalretraAttribute() : new RalretraAttribute();
                
                ralretraAttribute.Family = intermediateAttribute.Family;
                ralretraAttribute.Name = intermediateAttribute.Name;
                ralretraAttribute.Description = intermediateAttribute.Description;
                ralretraAttribute.Get = this.FormatCommand(intermediateAttribute.Read);
                ralretraAttribute.Set = this.FormatCommand(intermediateAttribute.Write);
                // Params stays null when the V2 attribute has none, unlike the V1 path, which uses
                // an empty list.
                ralretraAttribute.Params = intermediateAttribute.Params?.Select(p => p.Name).ToList();
                ralretraAttribute.Type = new RalretraAttributeType();
                ralretraAttribute.Tags = new HashSet<string>(intermediateAttribute.Tags ?? Array.Empty<string>());

                if (intermediateAttribute.Protocol != null)
                {
                    ralretraAttribute.Protocol = new RalretraAttributeV2Protocol()
                    {
                        FamilyId = intermediateAttribute.Protocol.FamilyId,
                        AttributeId = intermediateAttribute.Protocol.AttributeId,
                        RawOnly = intermediateAttribute.Protocol.RawOnly,

                        Read = this.ConvertOperationProtocol(ralretraModel, intermediateAttribute.Protocol.Read),
                        Write = this.ConvertOperationProtocol(ralretraModel, intermediateAttribute.Protocol.Write),
                    };
                }
                
                // Populate Parameters and IndexParameter if attribute reference an element
                this.UpdateParametersAndIndex(ralretraAttribute, ralretraModel.ElementsDictionary);

                // In V2 the index name is taken from the first in-parameter of the read element,
                // not from the JSON.
                if (ralretraAttribute.IndexParameter != null)
                {
                    ralretraAttribute.ParamIndex = ralretraAttribute.IndexParameter.Name;
                }

                if (intermediateAttribute.List != null)
                {
                    var modelAttributeList = ralretraModel.AttributeLists
                        .FirstOrDefault(al => al.Family == intermediateAttribute.List.Family && al.Name == intermediateAttribute.List.Name);

                    if (modelAttributeList != null)
                    {
                        ralretraAttribute.List = modelAttributeList;
                    }
                    else
                    {
                        _logger.Error($"Could not find list called: {intermediateAttribute.List.Family}.{intermediateAttribute.List.Name}");
                    }
                }
                
                ralretraModel.Attributes.Add(ralretraAttribute);
            }
        }

        /// <summary>
        /// A missing read or write operation stays null. A present one must carry LoginLevels.
        /// </summary>
        private RalretraAttributeOperationProtocol ConvertOperationProtocol(RalretraModel ralretraModel, IntermediateRalretraAttributeV2CommandProtocol intermediateOperation)
        {
            if (intermediateOperation == null)
            {
                return null;
            }

            return new RalretraAttributeOperationProtocol()
            {
                LoginLevels = intermediateOperation.LoginLevels.Select(ralretraModel.GetOrCreateLoginLevel).ToList(),
            };
        }

        /// <summary>
        /// Gives "family.name" in the same form the element dictionary is keyed by, or null when
        /// there is no command.
        /// </summary>
        private string FormatCommand(IntermediateNestedCommand nestedCommand)
        {
            if (nestedCommand?.Command != null)
            {
                return $"{nestedCommand.Command.Family}.{nestedCommand.Command.Name}";
            }

            return null;
        }

        private void UpdateAttributeV1ListFromV2Workaround(RalretraAttribute attribute, ICollection<RalretraAttributeList> modelAttributeLists, RalretraAttributeJsonV2[] attributesV2)
        {
            if (attributesV2 == null)
            {
                return;
            }

            // Matches on family and name and takes the first V2 entry that has a list. The list's
            // family defaults to the attribute's family.
            var attributeJsonV2 = attributesV2.FirstOrDefault(x => x.Family == attribute.Family && x.Name == attribute.Name && x.List != null);
            
            if (attributeJsonV2 != null)
            {
                string listFamily = attributeJsonV2.List.Family ?? attribute.Family;
                
                RalretraAttributeList modelAttributeList = modelAttributeLists.FirstOrDefault(x => x.Family == listFamily && x.Name == attributeJsonV2.List.Name);
                
                if (modelAttributeList == null)
                {
                    _logger.Error($"Could not find list called: \"{listFamily}/{attributeJsonV2.List.Name}\"");
                    return;
                }
                
                attribute.List = modelAttributeList;
            }
        }

        private void UpdateParametersAndIndex(RalretraAttribute attribute, RalretraElementDictionary modelElements)
        {
            try
            {
                // Write-only attributes (no Get) and raw-only attributes have no element to copy
                // parameters from.
                if (string.IsNullOrEmpty(attribute.Get) || attribute.Protocol.RawOnly)
                {
                    // write only attribute or the attribute is raw-only and do not have any RALRETRA defined Family/Command parameters
                    return;
                }
                
                // Attributes are pre-evaluated RALRETRA elements, so must there be a valid match for attributes.
                // as in Family-Command pair
                if (!modelElements.TryGetValue(attribute.Get, out var attrbuteElement))
                {
                    _logger.Error($"Could not find RalretraElement called: {attribute.Get}");
                    return;
                }

                // All attributes should have an index type per default, look that up based on attribute family name
                if (attrbuteElement.InParameters.Count > 0)
                {
                    // The first in-parameter of the read element is taken as the index. Parameters
                    // are cloned so that values set on the attribute do not change the element.
                    attribute.IndexParameter = attrbuteElement.InParameters.Values.First().CloneArgument();
                }
         
                foreach (var parameter in attrbuteElement.OutParameters)
                {
                    attribute.Parameters.Add(parameter.Key, parameter.Value.CloneArgument());
                }
            }
            catch (Exception e)
            {
                _logger.Error($"UpdateParametersAndIndex failed, error=" + e.Message);
            }           
        }

        private byte[] StringToByteArray(string hex)
        {
            // Reads pairs of hex digits, for example "0A1B" gives { 0x0A, 0x1B }. An odd length
            // makes the last Substring throw, which is reported as a conversion failure.
            return Enumerable.Range(0, hex.Length)
                        .Where(x => x % 2 == 0)
                        .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                        .ToArray();
        }

        /// <summary>
        /// Splits an element into a list of arguments.
        /// A double comma (,,) is kept as a comma inside an argument instead of acting as a separator,
        /// and the same is done for double parenthesis.
        /// </summary>
        /// <param name="argText"></param>
        /// <returns></returns>
        private List<string> SplitArguments(string argText)
        {
            // Doubled separators are swapped for placeholder characters before splitting, so they survive
            // Split and are turned back into single characters afterwards. For example
            // "(msg:a,,b)" gives one argument "msg:a,b".
            var hasDoubleComma = false;
            if (argText.IndexOf(",,", StringComparison.Ordinal) >= 0)
            {
                argText = argText.Replace(",,", "\u0001");
                hasDoubleComma = true;
            }

            var hasDoubleLeftParenthesis = false;
            if (argText.IndexOf("((", StringComparison.Ordinal) >= 0)
            {
                argText = argText.Replace("((", "\u0002");
                hasDoubleLeftParenthesis = true;
            }

            var hasDoubleRightParenthesis = false;
            if (argText.IndexOf("))", StringComparison.Ordinal) >= 0)
            {
                argText = argText.Replace("))", "\u0003");
                hasDoubleRightParenthesis = true;
            }

            argText = argText.Replace("((", "\u0002");
            argText = argText.Replace("))", "\u0003");

            // elements on the format system.reset(reset:2)
            char[] seps = { '(', ')', ',' };
            // Empty entries are dropped, so "()" and "" both give zero arguments.
            var args = argText.Split(seps, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < args.Count; i++)
            {
                if (hasDoubleComma)
                {
                    args[i] = args[i].Replace("\u0001", ",");
                }

                if (hasDoubleLeftParenthesis)
                {
                    args[i] = args[i].Replace("\u0002", "(");
                }

                if (hasDoubleRightParenthesis)
                {
                    args[i] = args[i].Replace("\u0003", ")");
                }
            }

            return args;
        }

        /// <summary>
        /// Parses the textual format arguments into a RalretraElement
        /// </summary>
        /// <param name="argText"></param>
        /// <param name="ralretraElement"></param>
        private void AddArgumentsToRalretraElement(string argText, RalretraElement ralretraElement)
        {
            // Text argumemt format example :   ("arg1:0x01", "arg2:arg2Value", "arg3:val3")
            var args = SplitArguments(argText.Trim());
            var argumentCount = args.Count;

            // No arguments at all is accepted for any element. Otherwise the count must equal the
            // number of defined in-parameters.
            if (argumentCount > 0 && ralretraElement.InParameters.Count != argumentCount)
            {
                FireParseFailed($"Number of arguments ({argumentCount}) does not match the RALRETRA definition. {ralretraElement.RequestAsText()}");
                throw new ArgumentOutOfRangeException(nameof(argumentCount));
            }

            for (int i = 0; i < args.Count; i++)
            {
                int argNameIndex = args[i].IndexOf(':');
                // A value below 1 means there is no ':' or the name before it is empty.
                if (argNameIndex < 1)
                {
                    FireParseFailed($"Arguments must be defined with name:value syntax. Missing name for argument number: {i - 1}");
                    throw new ArgumentOutOfRangeException(nameof(argNameIndex));
                }

                string argName = args[i][..argNameIndex].Trim();
                string argVal = args[i][(argNameIndex + 1)..].Trim();

                RalretraArgument outArg = null;
                foreach (var el in ralretraElement.InParameters)
                {
                    // Argument names match case-insensitively. A name given twice overwrites the
                    // first value and leaves another parameter unset.
                    if (el.Key.ToLower() == argName.ToLower())
                    {
                        //arg found!
                        outArg = el.Value;
                        break;
                    }
                }

                if (outArg == null)
                {
                    FireParseFailed("Argument named " + argName + " could not be found");
                    throw new ArgumentOutOfRangeException(nameof(argName));
                }

                try
                {
                    if (outArg.Type.IsEnum)
                    {
                        if (outArg.Type.TryParseEnumValue(argVal, out var enumValue) == false)
                        {
                            throw new ArgumentOutOfRangeException(nameof(outArg.Type));
                        }

                        outArg.Value = enumValue;
                        continue;
                    }

                    // Determine if input value is hex or number encoded
                    var numberStyle = argVal.StartsWith("0x") ? 16 : 10;

                    switch (outArg.Type.SimpleType)
                    {
                        case RalretraSimpleType.UCS2:
                            // Text values are taken untrimmed, so spaces after the ':' are kept,
                            // and any further ':' stays part of the value.
                            outArg.Value = args[i].Substring(argNameIndex + 1);
                            break;

                        case RalretraSimpleType.Ascii:
                            outArg.Value = args[i].Substring(argNameIndex + 1);
                            break;

                        case RalretraSimpleType.ByteArray:
                            outArg.Value = StringToByteArray(argVal);
                            break;

                        case RalretraSimpleType.Bool:
                            // "true" and "false" are matched in any case. Anything else must be a
                            // number that fits in a byte.
                            if (argVal.ToLower() == "false")
                                outArg.Value = 0;
                            else if (argVal.ToLower() == "true")
                                outArg.Value = 1;
                            else
                                outArg.Value = Convert.ToByte(argVal, numberStyle);
                            break;

                        case RalretraSimpleType.UInt8:
                            outArg.Value = Convert.ToByte(argVal, numberStyle);
                            break;

                        case RalretraSimpleType.UInt16:
                        case RalretraSimpleType.RoboticsVersion:
                            // Values outside the target type's range throw OverflowException,
                            // which is reported below as a conversion failure.
                            outArg.Value = Convert.ToUInt16(argVal, numberStyle);
                            break;

                        case RalretraSimpleType.UInt32:
                        case RalretraSimpleType.UnixTime:
                            outArg.Value = Convert.ToUInt32(argVal, numberStyle);
                            break;

                        case RalretraSimpleType.UInt64:
                            outArg.Value = Convert.ToUInt64(argVal, numberStyle);
                            break;

                        case RalretraSimpleType.Int8:
                            outArg.Value = Convert.ToSByte(NormalizeNegativeSigns(argVal), numberStyle);
                            break;

                        case RalretraSimpleType.Int16:
                            outArg.Value = Convert.ToInt16(NormalizeNegativeSigns(argVal), numberStyle);
                            break;

                        case RalretraSimpleType.Int32:
                            outArg.Value = Convert.ToInt32(NormalizeNegativeSigns(argVal), numberStyle);
                            break;

                        case RalretraSimpleType.Int64:
                            outArg.Value = Convert.ToInt64(NormalizeNegativeSigns(argVal), numberStyle);
                            break;

                        case RalretraSimpleType.Float:
                            outArg.Value = Convert.ToSingle(NormalizeNegativeSigns(argVal), _numberFormatInfo);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(outArg.Type), outArg.Type, null);
                    }
                }
                catch (Exception e)
                {
                    // Every conversion error is reported through ParseFailed and rethrown, and
                    // StringToRalretraElement turns it into a silent NoRalretraElement.
                    FireParseFailed($"Command {ralretraElement.FamilyAndCommand} failed: argument {argName} value '{argVal}' could not be converted to a {outArg.Type.Name}. {e.Message}");
                    throw new ArgumentOutOfRangeException(nameof(outArg.Type), e);
                }
            }
        }

        /// <summary>
        /// Generic function to wrap code that fires the Parsing complete event. 
        /// </summary>
        /// <param name="s"></param>
        private void FireParseCompleted(string s)
        {
            // Whatever string is passed becomes LoadedRalretraDefinition: the version after a model
            // parse, or the whole JSON text after ParseText.
            LoadedRalretraDefinition = s;
            ParseCompleted?.Invoke(this, s);
        }

        /// <summary>
        /// Parses Json based doc into RalretraModel object, and adds it to the model cache.
        /// </summary>
        /// <param name="version">(optional)Name of the version of the ralretra definition file</param>
        /// <param name="ralretraJsonModel">Ralretra definition string in Json format</param>
        /// <returns></returns>
        private RalretraModel ParseAndAddModel(string version, RalretraModelJson ralretraJsonModel)
        {
            var parsedModel = ParseRalretraModelJsonObject(version, ralretraJsonModel);

            // Cache the model
            if (_modelCacheEnabled)
            {
                // An existing cache entry for the same version is replaced.
                _modelCache[version] = parsedModel;
            }

            _logger.Info($"{nameof(Parser)}.{nameof(ParseAndAddModel)}: {version}");

            return parsedModel;
        }

        /// <summary>
        /// Parses a string into json and the creates a RalretraModel and adds it to the internal memory cache
        /// </summary>
        /// <param name="version"></param>
        /// <param name="definitionJson"></param>
        /// <returns></returns>
        private RalretraModel AddModel(string version, string definitionJson)
        {
            // Blank JSON is rejected before a model is created, and nothing is cached.
            if (string.IsNullOrWhiteSpace(definitionJson))
            {
                throw new ArgumentNullException(nameof(definitionJson));
            }

            RalretraModel model = new RalretraModel(version);

            try
            {
                var ralretraJsonModel = JsonSerializer.Deserialize<RalretraModelJson>(definitionJson, _serializerOptions);
                ParseToExistingModel(model, ralretraJsonModel);
                FireParseCompleted(definitionJson);
            }
            catch (Exception e)
            {
                FireParseFailed(e.Message);
                // The error is reported and then rethrown, so a failed parse never reaches the
                // cache.
                throw;
            }

            if (_modelCacheEnabled)
            {
                _modelCache[version] = model;
            }

            _logger?.Info($"Parser.AddModel({model.Version})");

            return model;
        }

        /// <summary>
        /// Parses text into defintions, use for both regular definitions and test definitions
        /// This method fires ParseCompleted and ParseFailed events correspondingly.
        ///
        /// Can be used on a test definition
        /// </summary>
        /// <param name="jsonText">json in string format</param>
        public void ParseText(RalretraModel model, string jsonText)
        {
            try
            {
                var ralretraJsonModel = JsonSerializer.Deserialize<RalretraModelJson>(jsonText, _serializerOptions);

                ParseToExistingModel(model, ralretraJsonModel);
                // Fires a second ParseCompleted, this time with the JSON text, after the one
                // raised inside ParseToExistingModel.
                FireParseCompleted(jsonText);
            }
            catch (JsonException e) // for System.Text.Json
            {
                FireParseFailed(e.Message);
                _logger?.Error(e);
            }
        }

        /// <summary>
        /// Converts a log file from protocol-type format to ralretra module format by logging the parsed logs.
        /// Creates a new file at outputFilePath.
        /// </summary>
        /// <param name="inputFilePath"></param>
        /// <param name="outputFilePath"></param>
        public bool ConvertLog(string inputFilePath, string outputFilePath)
        {
            // Blocks the calling thread until the asynchronous conversion has finished.
            return ConvertLogAsync(inputFilePath, outputFilePath).GetAwaiter().GetResult();
        }

        public async Task<bool> ConvertLogAsync(string inputFilePath, string outputFilePath)
        {
            if (string.IsNullOrEmpty(inputFilePath) ||
                !File.Exists(inputFilePath))
            {
                _logger.Error("invalid file path or none exising file at: " + inputFilePath);
                return false;
            }

            string[] inputLines;

            // Gzip input is unpacked by the formatter. Any other extension is read as plain text
            // lines.
            if (inputFilePath.EndsWith(".gzip") || inputFilePath.EndsWith(".gz"))
            {
                inputLines = SeltedorLogFormatter.GetLogsFromGzip(inputFilePath);
            }
            else
            {
                inputLines = File.ReadAllLines(inputFilePath);
            }

            // The first line holds the model version. An empty file gives a null version, which
            // loads RalretraModel.Empty.
            var logVersion = inputLines.FirstOrDefault();
            var model = await LoadModelAsync(logVersion, CancellationToken.None);

            if (model != null)
            {
                List<string> ralretraFormattedLines;
                try
                {
                    ralretraFormattedLines = SeltedorLogFormatter.ConvertLogs(inputLines, model);

                    // rename files if only folder name is provided
                    if (string.IsNullOrEmpty(Path.GetFileName(outputFilePath)))
                    {
                        outputFilePath += Path.GetFileNameWithoutExtension(inputFilePath);
                    }
                    
                    // change file type if provided path ends with " .* " extension
                    if (Path.HasExtension(outputFilePath))
                    {
                        var currentExtension = Path.GetExtension(outputFilePath);
                        if (!currentExtension.Equals(".log"))
                        {
                            outputFilePath = outputFilePath.Replace(currentExtension, ".log"); 
                        }
                    }
                    else
                    {
                        outputFilePath += ".log";
                    }
                    
                    SeltedorLogFormatter.SaveToLogFile(outputFilePath, ralretraFormattedLines);
                }
                catch (Exception e)
                {
                    _logger.Error("Failed formatting logs in file: " + inputFilePath);
                    _logger.Error(e);
                    return false;
                }

                _logger.Trace("Log conversion succeeded. File created at: " + outputFilePath);
                return true;
            }

            _logger.Error("Failed loading RalretraModel with version: " + logVersion);
            return false;
        }
    }
}
