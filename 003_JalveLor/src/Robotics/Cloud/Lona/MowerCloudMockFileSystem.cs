/*
 * Stands in for a cloud file store by keeping files under a folder in the application data
 * directory. That folder has one subfolder per container type plus one for mower-cycle uploads.
 * The constructor creates this layout and sweeps stray top-level entries into the mower-files
 * folder. Every later operation resolves a cloud path by combining the base folder, the chosen
 * subfolder and the given relative path. Uploads of log files go through the shared parser instead
 * of being copied. Most methods log exceptions and return false or null, and most async methods
 * wrap their synchronous twin in a completed task, while the path upload runs the other way.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lona
{
    public class MowerCloudMockFileSystem : IMowerCloudFileSystem
    {
        /// <summary>
        /// Root of the mock store; every path this class builds starts here.
        /// </summary>
        private readonly string _baseDir = Path.Combine(DirectoryHelper.GetApplicationDataFolder(), "MockMowerFileSystem");
        private readonly string _mowerFilesDir = LonaContainerType.MowerFiles.ToString().ToLower(); // == "mowerfiles"
        private readonly string _lonaOutputDir = LonaContainerType.LonaOutput.ToString().ToLower(); // == "lonaoutput"
        /// <summary>
        /// Target folder of UploadMowerCycleFile; none of the read methods here look in it.
        /// </summary>
        private const string _mowerCycleNotHandledDir = "mowercycle-nothandled";

        /// <summary>
        /// Shared by every log conversion in UploadFileToPathAsync.
        /// </summary>
        private readonly Parser _parser;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public MowerCloudMockFileSystem()
        {
            var mowerFilesPath = Path.Combine(_baseDir, _mowerFilesDir);
            var lonaOutputPath = Path.Combine(_baseDir, _lonaOutputDir);
            var mowerCycleNotHandledPath = Path.Combine(_baseDir, _mowerCycleNotHandledDir);

            try
            {
                //if this is the first run then these folders won't exist, create and move on with life
                if (!Directory.Exists(_baseDir))
                {
                    // On the first run the whole layout is created in one step.
                    Directory.CreateDirectory(_baseDir);
                    Directory.CreateDirectory(mowerFilesPath);
                    Directory.CreateDirectory(lonaOutputPath);
                    Directory.CreateDirectory(mowerCycleNotHandledPath);
                }
                else
                {
                    // if this is a first time run from an update the directory will exist but we need to create the subdirectories
                    if (!Directory.Exists(mowerFilesPath))
                    {
                        Directory.CreateDirectory(mowerFilesPath);
                    }

                    if (!Directory.Exists(lonaOutputPath))
                    {
                        Directory.CreateDirectory(lonaOutputPath);
                    }

                    if (!Directory.Exists(mowerCycleNotHandledPath))
                    {
                        Directory.CreateDirectory(mowerCycleNotHandledPath);
                    }

                    //move any files that will have existed from previous shutoffs while runnning this to the mock mower files directory
                    var currentFiles = Directory
                        .GetFileSystemEntries(_baseDir, "*", SearchOption.TopDirectoryOnly)
                        .Where(fileName => !fileName.EndsWith(_lonaOutputDir) && !fileName.EndsWith(_mowerFilesDir) && !fileName.EndsWith(_mowerCycleNotHandledDir))
                        .ToList();

                    // Files or folders left at the top level of the base folder are moved into
                    // mowerfiles, where the read methods can find them. An entry is left in place
                    // when its path ends with any of the three subfolder names.
                    foreach (var file in currentFiles)
                    {
                        // Strips the base folder plus a backslash to get the bare entry name.
                        // File.Move and Directory.Move throw if that name already exists in
                        // mowerfiles; the catch logs this, and the remaining entries stay unmoved.
                        var fileName = file.Replace(_baseDir + "\\", "");
                        if (File.Exists(file))
                        {
                            File.Move(file, Path.Combine(mowerFilesPath, fileName));
                        }
                        else
                        {
                            Directory.Move(file, Path.Combine(mowerFilesPath, fileName));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Setup errors are only logged; the object is still built and the parser still
                // created.
                _logger.Error(e);
            }

            //_parser is used when converting any .log or .log.gz files from a mower to RALRETRA and therefor needs to exist for what we are mocking
            _parser = new Parser();
        }


        /// <summary>
        /// The sync upload runs before the task is returned, so the task is already complete.
        /// </summary>
        public Task<bool> UploadFileAsync(string localPath, string subfolders = null)
        {
            return Task.FromResult(UploadFile(localPath, subfolders));
        }

        /// <summary>
        /// Copies the file into mowerfiles, optionally below subfolders, keeping its file name and
        /// overwriting any existing copy. Example: localPath "x\a.bin" with subfolders "/m1/cfg/"
        /// gives mowerfiles/m1/cfg/a.bin.
        /// </summary>
        public bool UploadFile(string localPath, string subfolders = null)
        {
            try
            {
                var directory = Path.Combine(_baseDir, _mowerFilesDir);
                var localFileInfo = new FileInfo(localPath);

                if (!string.IsNullOrEmpty(subfolders))
                {
                    // Parent-directory steps are rejected by a throw, which the catch below turns
                    // into false.
                    if (subfolders.Contains("../") || subfolders.Contains("..\\"))
                    {
                        throw new JalveLorException("subfolders: " + subfolders + " can not contain directory navigation like: '../' or '..\\'. ");
                    }

                    // TrimStart and TrimEnd remove every leading and trailing '/', so Path.Combine
                    // does not treat the subfolder as a rooted path that would replace the base.
                    subfolders = subfolders.StartsWith("/") ? subfolders.TrimStart('/') : subfolders;
                    subfolders = subfolders.EndsWith("/") ? subfolders.TrimEnd('/') : subfolders;

                    directory = Path.Combine(directory, subfolders);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }

                directory = Path.Combine(directory, localFileInfo.Name);

                // With overwrite on, uploading the same name again replaces the earlier copy.
                File.Copy(localPath, directory, true);

                _logger.Info("Saved file locally: " + directory);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Stores the file at the exact relative path cloudFilePath under mowerfiles, converting
        /// log files through SeltedorLogFormatter instead of copying them.
        /// </summary>
        public async Task<bool> UploadFileToPathAsync(string localFilePath, string cloudFilePath)
        { 
            try
            {
                //get the list of invalid chars and check the string
                char[] invalidPathChars = Path.GetInvalidPathChars();
                // A null or empty path, or any character from Path.GetInvalidPathChars, is
                // rejected by a throw that the catch maps to false.
                if (string.IsNullOrEmpty(localFilePath) || localFilePath.Any(p => invalidPathChars.Contains(p)))
                {
                    throw new JalveLorException(string.IsNullOrEmpty(localFilePath) ? "localFilePath can not be null or empty." : "localFilePath: " + localFilePath+ " contains invalid characters.");
                }
                if (string.IsNullOrEmpty(cloudFilePath) || cloudFilePath.Any(p => invalidPathChars.Contains(p)))
                {
                    throw new JalveLorException(string.IsNullOrEmpty(cloudFilePath) ? "cloudFilePath can not be null or empty." : "cloudFilePath: " + cloudFilePath + " contains invalid characters.");
                }

                // Full target file path. Its parent folders are created here, and CreateDirectory
                // does nothing if they already exist, so the later File.Create or File.Copy has a
                // place to write.
                var mowerFilesDir = Path.Combine(_baseDir, _mowerFilesDir, cloudFilePath);
                Directory.CreateDirectory(Path.GetDirectoryName(mowerFilesDir));

                // Any path containing ".log", such as "a.log" or "a.log.gz", goes through
                // conversion; all other files are copied byte for byte.
                if (localFilePath.Contains(".log"))
                {
                    if (IsGzipped(localFilePath))
                    {
                        // The stored name drops a .gz or .gzip extension from the cloud path,
                        // because the content written is decompressed. Example: cloudFilePath
                        // "c1/a.log.gz" writes mowerfiles/c1/a.log, while "c1/a.log" keeps its
                        // name.
                        string outputFileName = IsGzipped(cloudFilePath) ? Path.GetFileNameWithoutExtension(cloudFilePath) : Path.GetFileName(cloudFilePath);
                        string outputDirectory = Path.GetDirectoryName(mowerFilesDir);

                        using (FileStream inputFileStream = File.OpenRead(localFilePath))
                        using (FileStream outputStream = File.Create(Path.Combine(outputDirectory, outputFileName)))
                        using (GZipStream decompressionStream = new GZipStream(inputFileStream, CompressionMode.Decompress))
                        {
                            // The formatter reads from the decompression stream, so it receives
                            // decompressed bytes rather than the compressed file.
                            await SeltedorLogFormatter.ConvertLogStreamAsync(decompressionStream, outputStream, _parser, false, true);
                        }
                    }
                    else
                    {
                        // Uncompressed logs are converted straight into the target path;
                        // File.Create overwrites any existing file.
                        using (FileStream inputFileStream = File.OpenRead(localFilePath))
                        using (FileStream outputStream = File.Create(mowerFilesDir))
                        {
                            await SeltedorLogFormatter.ConvertLogStreamAsync(inputFileStream, outputStream, _parser, false, true);
                        }
                    }

                }
                else
                {
                    // Non-log files are copied unchanged, overwriting any existing file.
                    File.Copy(localFilePath, mowerFilesDir, true);

                    _logger.Info("Saved file locally: " + mowerFilesDir);
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }

        }

        /// <summary>
        /// Blocks the caller until the async upload, including any log conversion, has finished.
        /// </summary>
        public bool UploadFileToPath(string localFilePath, string cloudFilePath)
        {
            return UploadFileToPathAsync(localFilePath, cloudFilePath).GetAwaiter().GetResult();
        }

        public Task<bool> DownloadFileAsync(string fileName, string outputFilePath, LonaContainerType container = LonaContainerType.LonaOutput)
        {
            return Task.FromResult(DownloadFile(fileName, outputFilePath, container));
        }

        public bool DownloadFile(string fileName, string outputFilePath, LonaContainerType container = LonaContainerType.LonaOutput)
        {
            try
            {
                // Any container value other than LonaOutput reads from mowerfiles.
                var directory = container == LonaContainerType.LonaOutput ? _lonaOutputDir : _mowerFilesDir;
                var fullPath = Path.Combine(_baseDir, directory, fileName);

                // A missing source file is logged and reported as false; an existing
                // outputFilePath is overwritten by the copy below.
                if (!File.Exists(fullPath))
                {
                    _logger.Error("Could not find file " + fullPath);
                    return false;
                }

                File.Copy(fullPath, outputFilePath, true);

                _logger.Info("Saved file locally: " + outputFilePath);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }

            return true;
        }

        public Task<List<string>> ListFilesAsync(string cloudFilePath, LonaContainerType container)
        {
            return Task.FromResult(ListFiles(cloudFilePath, container));
        }

        /// <summary>
        /// Returns paths relative to the container folder, with matched folders expanded to every
        /// file below them. Null means the location was not found or an error occurred.
        /// </summary>
        public List<string> ListFiles(string cloudFilePath, LonaContainerType container)
        {
            try
            {
                _logger.Info($"Using directory: {container}");

                var directory = container == LonaContainerType.LonaOutput ? _lonaOutputDir : _mowerFilesDir;
                var fullPath = Path.Combine(_baseDir, directory, cloudFilePath);
                string wildCard = string.Empty;

                //If the fullpath does not exist, split by / and find all values besides the last piece of the path
                //This will allow for searching of specific file names rather than direct wildcards
                if (!Directory.Exists(fullPath))
                {
                    // When cloudFilePath is not a folder, its last segment becomes a name prefix
                    // searched in the parent folder. Example: "logs/cyc" with no such folder lists
                    // the entries of logs whose names start with "cyc".
                    wildCard = fullPath.Split('\\', '/').LastOrDefault();
                    fullPath = Path.GetDirectoryName(fullPath);

                    if (!Directory.Exists(fullPath))
                    {
                        _logger.Error("Could not find files using path " + cloudFilePath + " ");
                        return null;
                    }
                }

                // For an existing folder the wildcard stays empty, so the pattern is "*" and every
                // top-level entry matches.
                var results = Directory.GetFileSystemEntries(fullPath, wildCard + "*", SearchOption.TopDirectoryOnly);

                //We'll loop thorugh all results that weren't actual files and get their sub items and build a list of strings with the new results.
                var dirCombineFiles = new List<string>();
                foreach (var res in results)
                {
                    if(File.Exists(res))
                    {
                        dirCombineFiles.Add(res);
                    }
                    else
                    {
                        // A matched folder adds every file beneath it at any depth but not the
                        // folders themselves, so an empty folder adds nothing.
                        var files = Directory.GetFiles(res, "*", SearchOption.AllDirectories);
                        dirCombineFiles.AddRange(files);
                    }
                }

                //Normalize the output with other cloud implementations
                var resultStrList = new List<string>();
                foreach( var file in dirCombineFiles)
                {
                    // Removes the base and container folder prefix, joined with backslashes,
                    // leaving relative paths such as "logs\cyc1.log".
                    var justFileItem = file.Replace(_baseDir + "\\" + directory + "\\", "");
                    resultStrList.Add(justFileItem);
                    _logger.Info(justFileItem);
                }

                return resultStrList;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public Task<bool> UploadMowerCycleFileAsync(string localPath, string cloudPath)
        {
            return Task.FromResult(UploadMowerCycleFile(localPath, cloudPath));
        }

        /// <summary>
        /// Copies into the mowercycle-nothandled folder at cloudPath, creating parent folders
        /// first. Nothing here is caught and File.Copy does not overwrite, so an existing target or
        /// a bad path throws to the caller; otherwise the result is always true.
        /// </summary>
        public bool UploadMowerCycleFile(string localPath, string cloudPath)
        {
            var mowerCyclePath = Path.Combine(_baseDir, _mowerCycleNotHandledDir, cloudPath);
            var directoryPath = Path.GetDirectoryName(mowerCyclePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            File.Copy(localPath, mowerCyclePath);
            return true;

        }

        public Task<CloudFileItem> GetFilePropertiesAsync(string cloudFilePath, LonaContainerType container = LonaContainerType.LonaOutput)
        {
            return Task.FromResult(GetFileProperties(cloudFilePath, container));
        }

        public CloudFileItem GetFileProperties(string cloudFilePath, LonaContainerType container = LonaContainerType.LonaOutput)
        {
            _logger.Info($"Using directory: {container}");

            // Only the lonaoutput and mowerfiles folders are searched. A missing file returns null
            // after logging, and no exception handling surrounds the FileInfo reads.
            var directory = container == LonaContainerType.LonaOutput ? _lonaOutputDir : _mowerFilesDir;
            var fullPath = Path.Combine(_baseDir, directory, cloudFilePath);

            if (!File.Exists(fullPath))
            {
                _logger.Error("Target file for path: " + fullPath + " does not exist");
                return null;
            }

            var fileInfo = new FileInfo(fullPath);
            // FileInfo's local DateTime values convert implicitly to DateTimeOffset using the
            // local time zone offset.
            return new CloudFileItem
            {
                Created = fileInfo.CreationTime,
                LastModified = fileInfo.LastWriteTime,
                Size = fileInfo.Length
            };
        }

        /// <summary>
        /// Decides by extension only, ignoring case: "a.LOG.GZ" yields ".gz" and returns true,
        /// while "a.log" returns false. Path.GetExtension returns null only for null input, which
        /// the null check covers.
        /// </summary>
        private bool IsGzipped(string filePath)
        {
            string extension = Path.GetExtension(filePath);

            if (extension is null) return false;

            return extension.ToLower() is ".gzip"
                                        or ".gz";
        }

    }
}
