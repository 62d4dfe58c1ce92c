/*
 * Loads a test bundle, either a zip extracted into a fresh folder under TemporaryFiles or an
 * existing folder, and turns its index.json into an ordered list of BundleFile entries plus
 * metadata, cleanup settings, asserts and globals. ExtractAndOpen extracts the zip, then
 * OpenArchive picks index.py or index.json, while LoadTestsFromFolder goes straight to
 * OpenIndexFile, which parses the metadata, the asserts file and the sequence. The shared
 * _bundleFiles list is filled in place and handed to callers, and CollectionPopulated fires once
 * it is complete. Reload repeats whichever load path ran last, using _bundleLoadedIsZip and
 * _bundleFileLoaded, and CleanUp and CleanupOldFiles remove extracted folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.TestSuite;

namespace JalveLor.Bundle;

public class RalretraBundle
{
    private readonly IZipBundle _zip;
    /// <summary>
    /// The same list instance is returned by Files and by the load methods on their normal paths,
    /// so callers holding it see later clears and reloads.
    /// </summary>
    private readonly List<BundleFile> _bundleFiles = new();
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Root under which TemporaryFiles is placed; when empty, both ExtractAndOpen and
    /// CleanupOldFiles use the executable's folder instead.
    /// </summary>
    private readonly string _baseArchiveFolder;
    /// <summary>
    /// Set by ExtractAndOpen and cleared by LoadTestsFromFolder; Reload and CleanUp branch on it.
    /// </summary>
    private bool _bundleLoadedIsZip;
    /// <summary>
    /// Zip path or folder of the last load, which Reload uses to repeat it.
    /// </summary>
    private string _bundleFileLoaded = string.Empty;
    
    /// <summary>
    /// Only filled when the index has checkFirmwareScript, and neither Clear nor a new load resets
    /// it.
    /// </summary>
    public ScriptInfo CheckFirmwareInfo { get; set; } = new();
    public Dictionary<string, IAssert> Asserts { get; set; } = new();

    public Dictionary<string, dynamic> Globals { get; set; } =
        new Dictionary<string, dynamic>();

    [Obsolete("This property should not be used, the only script language supported in JalveLor is Python", true)]
    public ScriptLanguage ScriptLanguage { get; set; } = ScriptLanguage.Python;

    public RalretraBundle(IZipBundle zip, string baseArchiveFolder = "")
    {
        _zip = zip;
        _baseArchiveFolder = baseArchiveFolder;
    }

    public event EventHandler<IEnumerable<BundleFile>>? CollectionPopulated;
    public event EventHandler<string> FailedToLoadBundle;
    /// <summary>
    /// For zip loads this is the extraction folder and for folder loads the folder itself; the
    /// index.json and asserts paths are built from it.
    /// </summary>
    public string ArchiveFolder { get; set; }

    public IEnumerable<BundleFile> Files => _bundleFiles;
    public CleanupSection Cleanup { get; set; }

    public string BundleFileName { get; set; }
    public BundleMetadata Metadata { get; set; }

    /// <summary>
    /// File name without directory or extension, e.g. "C:\bundles\suite.zip" gives "suite"; for
    /// folder loads BundleFileName is index.json, so this gives "index", and an empty name gives
    /// "".
    /// </summary>
    public string BundleId
    {
        get
        {
            if(string.IsNullOrEmpty(BundleFileName)) return "";
        
            FileInfo fileInfo = new FileInfo(BundleFileName);
            return fileInfo.Name.Replace(fileInfo.Extension, "");
        }
    }

    public string Name { get; set; }
    public string RalretraDefinitionFile { get; set; }
    public bool HasTestMethodsListed { get; set; }

    
    /// <summary>
    /// Absent key gives null; a present value must be an object with string file and method,
    /// otherwise InvalidCastException, which OpenIndexFile wraps in FailedToOpenBundleException.
    /// </summary>
    public static CleanupSection? GetBundleCleanup(Newtonsoft.Json.Linq.JObject index)
    {
        if(!index.TryGetValue("cleanup",out var cleanupToken))
            return null;

        switch (cleanupToken)
        {
            case Newtonsoft.Json.Linq.JObject cleanup:
                if(!cleanup.TryGetValue("file", out var file) || file!.Type != Newtonsoft.Json.Linq.JTokenType.String)
                    throw new InvalidCastException("Cleanup property file was missing or not a string.");
                if (!cleanup.TryGetValue("method", out var method) || method!.Type != Newtonsoft.Json.Linq.JTokenType.String)
                    throw new InvalidCastException("Cleanup property method was missing or not a string.");
                
                return new CleanupSection(file!.ToString(), method!.ToString());
            default:
                throw new InvalidCastException($"Cleanup property was not an object, got {cleanupToken.Type}");
        }
    }

    [Obsolete("This method should not be used, the only script language supported in JalveLor is Python", true)]
    public ScriptLanguage DetectScriptLanguage(string file)
    {
        
        FileInfo info = new FileInfo(file);
        return info.Extension.ToLower() switch
        {
            ".py" => ScriptLanguage.Python,
            _ => ScriptLanguage.Undefined
        };
    }

    /// <summary>
    /// Parses an index.json and appends its sequence to _bundleFiles without clearing it, so its
    /// callers clear beforehand. ArchiveFolder must already be set because the asserts path is
    /// resolved against it. Any exception, including a missing name or sequence key, is logged and
    /// rethrown as FailedToOpenBundleException, and entries added before the failure stay in the
    /// list.
    /// </summary>
    public void OpenIndexFile(string fileName)
    {
        try
        {
            var fileContent = File.ReadAllText(fileName);
            var jObject = Newtonsoft.Json.Linq.JObject.Parse(fileContent);
            // Metadata is replaced before anything else is read, so it reflects this index even if
            // a later step fails.
            PopulateMetadata(jObject);

            if (jObject.TryGetValue("asserts", out var assertsFile))
                LoadAssertsFile(Path.Combine(this.ArchiveFolder,assertsFile.ToString()));

            Name = jObject["name"]!.ToString();
            
            if (jObject.TryGetValue("checkFirmwareScript", out var checkFirmware))
            {
                // When checkFirmwareScript is present, both file and method are required; a
                // missing one throws and aborts the whole load.
                CheckFirmwareInfo.File = checkFirmware["file"]!.ToString();
                CheckFirmwareInfo.Method = checkFirmware["method"]!.ToString();
            }

            
            Cleanup = GetBundleCleanup(jObject);

            var sequence = jObject["sequence"]!.ToObject<Newtonsoft.Json.Linq.JArray>();
            // Names entries that lack a string file. It starts at 1 and advances for every object
            // entry that is not a nested bundle, whether or not that entry has a file, e.g. a
            // first entry with file "a.py" and a second with only methods give "a.py" and
            // "method___2".
            var methodCount = 1;
            foreach (var sequenceEntry in sequence!)
            {

                // Non-object entries are skipped with a warning and do not advance methodCount.
                if (sequenceEntry is not Newtonsoft.Json.Linq.JObject sequenceEntryObj)
                {
                    _logger.Warn($"Bundle sequence entry was not an object, got {sequenceEntry.Type}");
                    continue;
                }

                var mandatory = false;

                if (sequenceEntryObj.TryGetValue("mandatory", out var mandatoryValue))
                {
                    // ToObject<bool> throws for a value it cannot convert, which aborts the load.
                    mandatory = mandatoryValue.ToObject<bool>();
                }

                var file = sequenceEntry["file"] != null && sequenceEntry["file"]!.Type == Newtonsoft.Json.Linq.JTokenType.String ? sequenceEntry["file"]!.ToString() : "method___" + methodCount.ToString();

                string cleanup = GetFileCleanup(sequenceEntryObj);
                
                //Check if it's a nested bundle
                if (sequenceEntryObj.TryGetValue("bundle", out var nestedBundleName))
                {
                    var bundleName = nestedBundleName.ToString();
                    // Nested bundles use the bundle name as both name and description, ignore
                    // description and methods, and leave methodCount unchanged.
                    _bundleFiles.Add(new BundleFile()
                    {
                        Name = bundleName,
                        IsMandatory = mandatory,
                        Description = bundleName,
                        Cleanup = cleanup,
                        Type = TestFileType.NestedBundle
                    });
                    continue;
                }

                

                // Falls back to the file name, or the generated method___ name, when description
                // is absent or not a string.
                var description = sequenceEntry["description"] != null && sequenceEntry["description"]!.Type == Newtonsoft.Json.Linq.JTokenType.String ? sequenceEntry["description"]!.ToString() : file;
                
                var bundleFile = new BundleFile()
                {
                    Name = file,
                    IsMandatory = mandatory,
                    Description = description,
                    Cleanup = cleanup
                };


                _bundleFiles.Add(bundleFile);

                // Each array element is added by its string form; a methods key that is not an
                // array is ignored.
                if (sequenceEntry["methods"] != null && sequenceEntry["methods"]!.Type == Newtonsoft.Json.Linq.JTokenType.Array)
                {
                    var methods = sequenceEntry["methods"]!.ToObject<Newtonsoft.Json.Linq.JArray>();

                    foreach (var method in methods!)
                    {
                        var methodName = method.ToString();
                        bundleFile.AddMethod(methodName);
                    }
                }

                methodCount++;
            }
            // Fires only after the whole sequence is read; a failure earlier skips the event.
            FireCollectionPopulated(_bundleFiles);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw new FailedToOpenBundleException("Failed to open bundle.", ex);
        }
        
    }

    //Get file specific cleanup script or method
    private static string GetFileCleanup(Newtonsoft.Json.Linq.JObject sequenceEntry)
    {
        // Anything but a string value yields an empty string, so a missing per-entry cleanup is
        // never null.
        return sequenceEntry.TryGetValue("cleanup", out var cleanup) && cleanup.Type == Newtonsoft.Json.Linq.JTokenType.String ? cleanup.ToString() : string.Empty;
    }

    private void FireCollectionPopulated(IEnumerable<BundleFile> e)
    {
        CollectionPopulated?.Invoke(this, e);
    }

    protected virtual void FireFailedToLoadBundle(string e)
    {
        FailedToLoadBundle?.Invoke(this, e);
    }

    /// <summary>
    /// Resets asserts, the remembered load path and the file list; Globals, Metadata, Name and
    /// ArchiveFolder keep their values.
    /// </summary>
    public void Clear()
    {
        Asserts.Clear();
        _bundleFileLoaded = string.Empty;
        _bundleFiles.Clear();
    }

    /// <summary>
    /// Deletes, with their contents, the subfolders of TemporaryFiles created earlier than now
    /// minus daysToKeepFiles; files directly in TemporaryFiles are left. With the default 14, a
    /// folder created 15 days ago goes and one created 13 days ago stays. Errors are logged, not
    /// rethrown, and stop the remaining deletions.
    /// </summary>
    public void CleanupOldFiles(int daysToKeepFiles = 14)
    {
        _logger.Info("CleanupOldFiles");
        var temporaryArchiveFolder = string.Empty;
        try
        {
            if (string.IsNullOrEmpty(_baseArchiveFolder))
            {
                temporaryArchiveFolder = Path.Combine(DirectoryHelper.GetExeFolder(),"TemporaryFiles");
            }
            else
            {
                var paths = new List<string>{ _baseArchiveFolder, "TemporaryFiles" }.ToArray();
                temporaryArchiveFolder = Path.Combine(paths);
            }
            
            if (Directory.Exists(temporaryArchiveFolder))
            {
                _logger.Trace($"Removing files older than {daysToKeepFiles} days from: {temporaryArchiveFolder}");

                DirectoryInfo dirInfo = new DirectoryInfo(temporaryArchiveFolder);
                foreach (var dir in dirInfo.GetDirectories())
                {
                    if (dir.CreationTime<DateTime.Now.AddDays(-daysToKeepFiles))
                    {
                        dir.Delete(true);
                    }
                }
            }
            else
            {
                _logger.Trace("Dictionary: " + temporaryArchiveFolder + " was not found on this system.");
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to during cleanup of old files from: " +temporaryArchiveFolder);
            _logger.Error(ex);
        }
    }

    public IEnumerable<BundleFile> ExtractAndOpen(string fileName, bool replaceFileName = false)
    {
        // Each load records its path, so Reload re-extracts the zip opened last.
        _bundleFileLoaded = fileName;


        // Marked before extraction, so Reload and CleanUp treat this load as a zip even if a later
        // step throws.
        _bundleLoadedIsZip = true;
        var endChar = Path.DirectorySeparatorChar;
        
        // Each call extracts into a new GUID-named folder; this branch uses the hyphenated GUID
        // form and the base-folder branch the 32-digit form without hyphens.
        if (string.IsNullOrEmpty(_baseArchiveFolder))
        {
            var exeFolder = DirectoryHelper.GetExeFolder();

            // Appended only when missing, so the exe folder and TemporaryFiles are joined by one
            // separator.
            if (!exeFolder.EndsWith(endChar.ToString()))
            {
                exeFolder += endChar;
            }
            ArchiveFolder = $"{exeFolder}TemporaryFiles{endChar}{Guid.NewGuid()}";
        }
        else
        {
            var paths = new List<string>{ _baseArchiveFolder, "TemporaryFiles", Guid.NewGuid().ToString("N") }.ToArray();
            ArchiveFolder = Path.Combine(paths);
        }

        BundleFileName = fileName;
        Directory.CreateDirectory(ArchiveFolder);
        // Extraction must come before OpenArchive, since index.json and the asserts file are read
        // from the extracted folder on disk.
        _zip.ExtractToDirectory(fileName, ArchiveFolder);
        OpenArchive(fileName);
        
        // If the bundle has no index file, OpenArchive only raises FailedToLoadBundle, and this
        // returns the emptied list.
        return _bundleFiles;
    }


    /// <summary>
    /// A missing index.json returns a new empty list and changes nothing but the zip flag. Any
    /// other failure is logged and swallowed, and the current _bundleFiles is returned, possibly
    /// partly filled.
    /// </summary>
    public IEnumerable<BundleFile> LoadTestsFromFolder(string folder)
    {
        _bundleLoadedIsZip = false;
        try
        {
            _logger.Trace("LoadTestsFromFolder " + folder);
            var indexFile = folder + Path.DirectorySeparatorChar + "index.json";
            if (!File.Exists(indexFile))
            {
                _logger.Warn("index.json not found in folder: " + folder);
                return new List<BundleFile>();
            }
                
            // Set before Clear, which does not touch it, so relative asserts paths resolve inside
            // this folder.
            ArchiveFolder = folder;
            Clear();
            // Assigned after Clear because Clear empties it.
            _bundleFileLoaded = folder;
            OpenIndexFile(indexFile);
            // Set only when OpenIndexFile returns normally.
            HasTestMethodsListed = true;
            BundleFileName = indexFile;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return _bundleFiles;
    }

    /// <summary>
    /// Drops the current files and asserts and repeats the last load from _bundleFileLoaded: a zip
    /// is extracted again into a new folder, a folder has its index.json read again. With nothing
    /// loaded yet, the flag is false and LoadTestsFromFolder gets an empty path.
    /// </summary>
    public IEnumerable<BundleFile> Reload()
    {
        Asserts.Clear();
        _bundleFiles.Clear();
        if (_bundleLoadedIsZip)
        {
            return ExtractAndOpen(_bundleFileLoaded, true);
        }
        return LoadTestsFromFolder(_bundleFileLoaded);
    }

    public void CleanUp()
    {
        try
        {
            Clear();
            // The folder is deleted recursively. For folder loads, ArchiveFolder is the loaded
            // folder itself, so it is only deleted for zip extractions.
            if (_bundleLoadedIsZip && ArchiveFolder != null && Directory.Exists(ArchiveFolder))
                Directory.Delete(ArchiveFolder, true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// index.py wins over index.json when both are present; names are compared case-insensitively
    /// and must match the whole entry name.
    /// </summary>
    private void OpenArchive(string fileName)
    {
        BundleFileName = fileName;
        _bundleFiles.Clear();
        var entries = _zip.OpenRead(fileName);
        var indexFileName = entries.FirstOrDefault(e => e.ToLower() == "index.py");
        var indexFileNameJson = entries.FirstOrDefault(e => e.ToLower() == "index.json");
        if (indexFileName == null && indexFileNameJson == null)
        {
            FireFailedToLoadBundle(
                "Bundle has no index file. A bundle needs to include a index.py or a index.json file in the root of the bundle.");
            return;
        }

        // A Python index yields a single entry named by the part before the first dot, e.g.
        // "Index.py" gives "Index", and the bundle is marked as having no listed test methods.
        if (indexFileName != null)
        {
            var file = indexFileName.Split('.');
            _bundleFiles.Add(new BundleFile() { Name = file[0] });
            FireCollectionPopulated(_bundleFiles);
            HasTestMethodsListed = false;
            return;
        }

        // Uses the entry name as stored in the archive, keeping its original casing in the path
        // under ArchiveFolder.
        OpenIndexFile(ArchiveFolder + Path.DirectorySeparatorChar + indexFileNameJson);
        HasTestMethodsListed = true;
    }

    /// <summary>
    /// Each field falls back to a default when missing, e.g. version becomes "1" and deviceType 0.
    /// Without a metadata key every string is empty and both arrays hold one empty string.
    /// </summary>
    private void PopulateMetadata(Newtonsoft.Json.Linq.JObject index)
    {
        if (index.TryGetValue("metadata", out var metadataToken))
        {
            var metadata = metadataToken.Value<Newtonsoft.Json.Linq.JObject>();

            var platformsMetadata =
                GetMetadataValue(metadata, "platforms", new Newtonsoft.Json.Linq.JArray());

            var platforms = new List<string>();
            // Each platform is kept in its string form, as are the supported devices below.
            foreach (var platform in platformsMetadata)
            {
                platforms.Add(platform.ToString());
            }
            
            var supportedDevicesMetadata =
                GetMetadataValue(metadata, "supportedDevices", new Newtonsoft.Json.Linq.JArray());

            var supportedDevices = new List<string>();
            foreach (var device in supportedDevicesMetadata)
            {
                supportedDevices.Add(device.ToString());
            }

            var config = GetMetadataConfig(GetMetadataValue<Newtonsoft.Json.Linq.JObject>(metadata,"config",null));
            
            Metadata = new BundleMetadata(
                GetMetadataValue(metadata, "version", "1"),
                GetMetadataValue(metadata, "originalFilename", ""),
                GetMetadataValue(metadata, "articleNumber", ""),
                GetMetadataValue(metadata, "uniqueDescriptiveName", ""),
                GetMetadataValue(metadata, "type", ""),
                GetMetadataValue(metadata, "deviceType", 0),
                GetMetadataValue(metadata, "deviceVariant", 0),
                GetMetadataValue(metadata, "creationDate", DateTime.MinValue),
                GetMetadataValue(metadata, "origin",""),
                platforms.ToArray(),
                supportedDevices.ToArray(),
                config);
        }
        else
        {
            Metadata = new BundleMetadata("","","","","",0,0,DateTime.MinValue,"",new string[]{""},new string[]{""},default(BundleMetadataConfig));
        }
    }

    /// <summary>
    /// A missing config gives the parameterless BundleMetadataConfig; otherwise group, type and
    /// variant each default to 0.
    /// </summary>
    private BundleMetadataConfig GetMetadataConfig(Newtonsoft.Json.Linq.JObject? metadataConfig)
    {
        if (metadataConfig == null) return new BundleMetadataConfig();

        var config = metadataConfig.Value<Newtonsoft.Json.Linq.JObject>();
        return new BundleMetadataConfig(
            GetMetadataValue(config,"group",0),
            GetMetadataValue(config,"type",0),
            GetMetadataValue(config,"variant",0)
            );
    }

    /// <summary>
    /// Returns the converted value when the key exists, and a value ToObject cannot convert to T
    /// throws. Otherwise the default is written into the JObject and returned, so the parsed index
    /// is modified.
    /// </summary>
    private T GetMetadataValue<T>(Newtonsoft.Json.Linq.JObject metadata,string name, T defaultValue)
    {
        if(metadata.TryGetValue(name,out var metadataValue))
        {
            return metadataValue.ToObject<T>();
        }

        metadata[name] = (dynamic)defaultValue;
        return defaultValue;
    }

    /// <summary>
    /// Clears Asserts first, so a missing file leaves none, only a warning. A root array holds only
    /// asserts; a root object must carry asserts and globals arrays; any other root kind is
    /// ignored.
    /// </summary>
    private void LoadAssertsFile(string fileName)
    {
        Asserts.Clear();
        if (!File.Exists(fileName))
        {
            _logger.Warn("Test definitions file " + fileName + ", defined in index.json does not exist.");
            return;
        }
        var testsFileContent = File.ReadAllText(fileName);
        var j = Newtonsoft.Json.Linq.JToken.Parse(testsFileContent);
        switch (j)
        {
            case Newtonsoft.Json.Linq.JArray jArray:
                PopulateAsserts(jArray);
                break;
            case Newtonsoft.Json.Linq.JObject jObject:
                dynamic definitions = jObject;
                PopulateAsserts(definitions.asserts);
                PopulateGlobals(definitions.globals);
                break;
        }
    }

    /// <summary>
    /// Later duplicate keys overwrite earlier ones, and existing Globals are not cleared here, so
    /// values from earlier loads persist unless overwritten.
    /// </summary>
    private void PopulateGlobals(Newtonsoft.Json.Linq.JArray globals)
    {
        foreach (dynamic entryToken in globals)
        {
            string key = entryToken.key;
            dynamic val = entryToken.value;
            Globals[key] = val;
        }
    }

    /// <summary>
    /// Each element must be an object, or the foreach cast throws; an operand string outside the
    /// six mapped ones throws as well.
    /// </summary>
    private void PopulateAsserts(Newtonsoft.Json.Linq.JArray asserts)
    {
        foreach (Newtonsoft.Json.Linq.JObject assertObject in asserts)
        {
            var operand = assertObject["operand"]!.ToString();
            var assertOperand = operand switch
            {
                "<" => TestOperator.AssertLessThan,
                ">" => TestOperator.AssertGreaterThan,
                "<>" => TestOperator.AssertInRange,
                "><" => TestOperator.AssertNotInRange,
                "=" => TestOperator.AssertEqual,
                "!=" => TestOperator.AssertNotEqual,
                _ => throw new ArgumentOutOfRangeException()
            };
            Assertion assertion;

            // Without maxValue, the value's JSON type selects the constructor and booleans become
            // 1 or 0; a null or any other type throws.
            if (!assertObject.TryGetValue("maxValue", out var maxValueToken))
            {
                var valueToken = assertObject["value"]!;
                assertion = valueToken.Type switch
                {
                    Newtonsoft.Json.Linq.JTokenType.Integer => new Assertion(valueToken.ToObject<int>()),
                    Newtonsoft.Json.Linq.JTokenType.Float => new Assertion(valueToken.ToObject<double>()),
                    Newtonsoft.Json.Linq.JTokenType.String => new Assertion(valueToken.ToObject<string>()),
                    Newtonsoft.Json.Linq.JTokenType.Boolean => new Assertion(valueToken.ToObject<bool>() ? 1 : 0),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
            else
            {
                // With maxValue, both bounds are converted to the value's type, e.g. value 2 and
                // maxValue 5 give Assertion(2, 5) as integers; string values throw here.
                var valueToken = assertObject["value"]!;
                var maxValue = assertObject["maxValue"]!;
                if (valueToken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    assertion = new Assertion(valueToken.ToObject<int>(), maxValue.ToObject<int>());
                else if (valueToken.Type == Newtonsoft.Json.Linq.JTokenType.Float)
                    assertion = new Assertion(valueToken.ToObject<double>(), maxValue.ToObject<double>());
                else if (valueToken.Type == Newtonsoft.Json.Linq.JTokenType.Boolean)
                    assertion = new Assertion(valueToken.ToObject<bool>() ? 1 : 0, maxValue.ToObject<bool>() ? 1 : 0);
                else
                    throw new ArgumentOutOfRangeException();
            }


            assertion.Operand = assertOperand;
            // description and name are required, and a repeated name throws from Dictionary.Add,
            // failing the whole load through OpenIndexFile.
            assertion.Description = assertObject["description"]!.ToString();
            assertion.Name = assertObject["name"]!.ToString();
            // When visible is absent the Assertion keeps its own default.
            if (assertObject.TryGetValue("visible", out var visible))
                assertion.Visible = visible.ToObject<bool>();
            Asserts.Add(assertion.Name, assertion);
        }
    }
}
