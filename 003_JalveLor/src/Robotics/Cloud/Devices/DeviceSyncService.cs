/*
 * Watches a directory for JSON records, uploads each one through the first registered writer that
 * can parse it, and deletes or moves the file depending on the outcome. A background loop started
 * by the constructor fetches a blob container once, then every CheckInterval checks for
 * credentials and runs ScanDirectoryAsync. The scan picks GUID-named files and hands each to
 * UploadFileAsync, which uploads local resource files to blob storage, rewrites the record with
 * their URIs, then sends it. IsRunning and the reset event allow one scan at a time and let
 * RunNowAsync wait for a scan that is already running.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.Net;
using JalveLor.Statistics;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.TestSuite;

namespace JalveLor.Robotics.Cloud.Devices
{

    /// <summary>
    /// Synchronizes device data when new statistics files are found
    /// and writes snapshot to cloud.
    /// </summary>
    public class DeviceSyncService : IDisposable
	{
		/// <summary>
		/// Starts signalled, so a wait before any scan returns at once; ScanDirectoryAsync resets
		/// it while scanning and sets it again when done.
		/// </summary>
		private readonly ManualResetEvent _waitForComplete = new ManualResetEvent(true);
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Searched in registration order: UploadFileAsync uses the first writer whose Parse
		/// returns a container, and WriteAsync looks up a writer by exact type.
		/// </summary>
		private readonly List<IEntryWriter> _supportedFormats = new List<IEntryWriter>();
		private readonly IUserCredentialsProvider _userProvider;
		private readonly ITestCaseStatisticsCollector _testCaseStatisticsCollector;
		private readonly IBlobStorage _blobs;
		private readonly string _directory;

		/// <summary>
		/// Owned by the current monitoring loop; Stop cancels and clears it so that Start can
		/// create a new one.
		/// </summary>
		private CancellationTokenSource _cancelMonitoring;
		/// <summary>
		/// Set once by the monitoring loop; while it is null, resource files are not uploaded.
		/// </summary>
		private IBlobContainer _blobContainer;
		/// <summary>
		/// Makes the large-backlog warning fire at most once per service instance.
		/// </summary>
		private bool _alreadyWarned;

		/// <summary>
		/// Subfolders of the watched directory; files moved there are not rescanned, because the
		/// scan lists only the top folder.
		/// </summary>
		public const string ConflictsFolder = "conflicts";
		public const string RejectsFolder = "rejected";

		/// <summary>
		/// Gets or sets the directory check interval, default 10 seconds.
		/// </summary>
		public TimeSpan CheckInterval { get; set; } = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Initializes an instance of the <see cref="DeviceSyncService"/> class.
		/// </summary>
		public DeviceSyncService(string directory, IUserCredentialsProvider userProvider, IDeviceManagementService deviceManagementService = null, IBlobStorage blobs = null, ITestCaseStatisticsCollector testCaseStatisticsCollector = null)
		{
			// Writers are added before Start so the first scan sees both. Start runs the loop on a
			// worker thread, so Initialized becomes true while the first scan may still be
			// pending.
			_directory = directory;
			_blobs = blobs ?? new MockBlobStorage();
			_userProvider = userProvider;
			_testCaseStatisticsCollector = testCaseStatisticsCollector ?? new TestCaseStatisticsCollector();
			// When no device service is given, one is built against a fixed endpoint and shared by
			// both writers.
			var deviceService = deviceManagementService ?? new DeviceManagementService("https://devices-api.example/devices/", null);

			AddFormat(new TestResultWriter(userProvider, deviceService));
			AddFormat(new SnapshotWriter(userProvider, deviceService));
			Start();

			Initialized = true;
		}

		/// <summary>
		/// Invoked when a new document file has been successfully uploaded.
		/// </summary>
		public event EventHandler<string> FileUploaded;

		/// <summary>
		/// Invoked before a file is deleted.
		/// </summary>
		public event EventHandler<string> BeforeFileDeleted;

		/// <summary>
		/// Invoked when a uploaded document file has been rejected.
		/// </summary>
		public event EventHandler<string> FileRejected;

		/// <summary>
		/// Invoked when a file has a conflict.
		/// </summary>
		public event EventHandler<string> FileConflict;

		/// <summary>
		/// Gets the latest exception
		/// </summary>
		public Exception LatestException { get; private set; }

		/// <summary>
		/// Gets whether the synchronization service has been initialized
		/// </summary>
		public bool Initialized { get; private set; }

		public bool IsRunning { get; private set; }

		public WaitHandle WaitForUploadHandle => _waitForComplete;

		/// <summary>
		/// If a scan is in progress, this blocks the calling thread until that scan finishes and
		/// returns without scanning again; otherwise it scans at once, even when monitoring is
		/// stopped.
		/// </summary>
		public async Task RunNowAsync()
		{
			if (this.IsRunning)
			{
				_waitForComplete.WaitOne();
				return;
			}

			await this.ScanDirectoryAsync();
		}

		/// <summary>
		/// Starts task scheduler.
		/// </summary>
		public void Start()
		{
			// A live, uncancelled source means a loop is already running, so a second Start does
			// nothing; after Stop or a failed container fetch the source is cancelled and a new
			// loop can start.
			var isRunning = this._cancelMonitoring != null && !this._cancelMonitoring.IsCancellationRequested;
			if(isRunning)
			{
				return;
			}

			var cancelMonitoring = new CancellationTokenSource();
			this._cancelMonitoring = cancelMonitoring;

			try
			{
				_ = Task.Run(async () =>
				{
					this._logger.Trace("DeviceSync started.");

					try
					{
						// Fetched once per loop; if the fetch fails, the loop cancels its own
						// source and exits, so calling Start again retries it.
						this._blobContainer = await this._blobs.GetContainerAsync("resources", cancelMonitoring.Token);
					}
					catch (Exception ex)
					{
						this._logger.Error("Failed to create resource container " + ex.Message + ".");
						cancelMonitoring.Cancel();
						return;
					}

					try
					{
						while (!cancelMonitoring.IsCancellationRequested)
						{
							// Credentials are checked on every round; without a user the scan is
							// skipped, but the loop keeps polling.
							var user = await this._userProvider.GetUserCredentialsAsync();
							if (user == null)
							{
								_logger.Warn("Not scanning directory: provided user was null");
							}
							
							else
							{
								await ScanDirectoryAsync();
							}


							// CheckInterval is read on every round, so a change applies to the
							// next wait; Stop cancels this token, Delay then throws
							// TaskCanceledException, and the loop ends quietly below.
							await Task.Delay(CheckInterval, cancelMonitoring.Token);
						}
					}
					catch (TaskCanceledException)
					{
					}
					catch (Exception ex)
					{
						_logger.Error(ex);
					}

					_logger.Trace("DeviceSync stopped.");
				}, cancelMonitoring.Token);

			}
			catch (TaskCanceledException)
			{
			}
		}

		/// <summary>
		/// Accepts only a type with a registered writer, matched exactly against typeof(T), so a
		/// subclass of a supported type throws NotSupportedException. The record is saved in
		/// writeFolder if that folder exists, and otherwise (including for the empty default) in
		/// the watched directory, where a later scan picks it up if its name passes
		/// FilterOnFileNameIsGuid.
		/// </summary>
		public async Task<bool> WriteAsync<T>(T deviceData, string writeFolder = "") where T : IResourceContainer
		{
			var format = _supportedFormats.Find(e => e.Type == typeof(T));
			if (format == null)
			{
				throw new NotSupportedException($"The type {typeof(T)} is not supported.");
			}

			var directory = (Directory.Exists(writeFolder) ? writeFolder : _directory);
			var filePath = directory + "/" + deviceData.GetFilenameWithoutExtension() + ".json";

            var result = await _testCaseStatisticsCollector.SaveAsync(deviceData, filePath);

			return result;
		}

		/// <summary>
		/// Add support for a response body format.
		/// </summary>
		/// <param name="writer">Entry</param>
		public void AddFormat(IEntryWriter writer)
		{
			this._supportedFormats.Add(writer);
		}

		/// <summary>
		/// Stops service from monitoring directory.
		/// </summary>
		public void Stop()
		{
			this._cancelMonitoring?.Cancel();
			this._cancelMonitoring = null;
		}

		public void Dispose()
		{
			this.Stop();
			this.FileUploaded = null;
			this.BeforeFileDeleted = null;
			this.FileRejected = null;
			this.FileConflict = null;
			this._waitForComplete.Dispose();
			this._cancelMonitoring?.Dispose();
		}

		/// <summary>
		/// Processes and uploads the found file.
		/// </summary>
		private async Task UploadFileAsync(string fileName)
		{
			// Set only after SendAsync succeeds; the finally block deletes the file only in that
			// case, so a failure that does not move the file leaves it in place for the next scan.
			var fileUploadedSuccess = false;

			try
			{
				this._logger.Info($"Device data file found: {fileName}");
				var body = File.ReadAllText(fileName);
				IEntryWriter writer = null;
				IResourceContainer container = null;
				// Writers are tried in registration order, TestResultWriter before SnapshotWriter;
				// a Parse that throws or returns null counts as no match, and the next writer is
				// tried.
				foreach (var format in this._supportedFormats)
				{
					try
					{
						container = format.Parse(body);
						if (container != null)
						{
							writer = format;
							break;
						}
					}
					catch (Exception)
					{
						continue;
					}
				}

				// No writer matched: the file stays where it is and is tried again on every scan.
				if (writer == null)
				{
					// This type is not supported
					return;
				}

				if (container == null)
				{
					this._logger.Error($"Failed to parse file {fileName}");
					return;
				}

				try
				{
					// Runs before sending so that the record carries remote URIs; if it throws,
					// the method returns and the file is kept for a later retry.
					await this.UploadResourceFilesAsync(container, fileName);
				}
				catch (Exception ex)
				{
					this.LatestException = ex;
					this._logger.Error(ex, "Failed to upload document resources");
					return;
				}

				try
				{
					var cancel = _cancelMonitoring?.Token ?? CancellationToken.None;
					await writer.SendAsync(container, cancel);
					fileUploadedSuccess = true;
					this._logger.Info($"Data file successfully uploaded: {fileName}");

					try
					{
						// Handlers get the parsed container as sender; their exceptions are
						// swallowed so they cannot turn a completed upload into a failure.
						FileUploaded?.Invoke(container, fileName);
					}
					catch (Exception)
					{
					}
				}
				catch (DeviceManagementException ex)
				{
					this.LatestException = ex;
					string outputDir = string.Empty;

					// A 409 moves the file to the conflicts folder, and a 400, 406 or 413 moves it
					// to the rejected folder, each raising its event; any other status leaves
					// outputDir empty, so the file stays and is retried on the next scan.
					switch(ex.StatusCode)
					{
						case HttpStatusCode.Conflict:
							outputDir = ConflictsFolder;
							FireFileConflict(fileName);
							this._logger.Error(ex);
							this._logger.Error($"Conflict while uploading with status code: {ex.StatusCode}");
							this._logger.Error($"Conflict while uploading with message: {ex.Message}");
							break;
						case HttpStatusCode.BadRequest:
						case HttpStatusCode.NotAcceptable:
						case HttpStatusCode.RequestEntityTooLarge:
							outputDir = RejectsFolder;
							FireFileRejected(fileName);
							this._logger.Error(ex);
							this._logger.Error($"Error while uploading with status code: {ex.StatusCode}");
							this._logger.Error($"Error while uploading with message: {ex.Message}");
							break;
						default:
							this._logger.Error(ex);
							this._logger.Error($"Error while uploading with status code: {ex.StatusCode}");
							this._logger.Error($"Error while uploading with message: {ex.Message}");
							break;
					}

					HandleRejectedFile(fileName, outputDir);
				}
				catch (JalveLor.Exceptions.JalveLorException ex)
				{
					// Treated as an invalid or corrupt record, so the file always goes to the
					// rejected folder.
					this.LatestException = ex;
					FireFileRejected(fileName);
					this._logger.Error(ex);
					this._logger.Error($"Error while uploading invalid or corrupt file.");
					HandleRejectedFile(fileName, RejectsFolder);
				}
				catch (Exception ex)
				{
					// Any other failure, such as a writer finding no credentials, only records the
					// exception; the file stays for a retry.
					this.LatestException = ex;
					this._logger.Error(ex);
				}
			}
			catch(Exception ex)
			{
				this._logger.Error($"Skipped file {fileName}: {ex.Message}.");
			}
			finally
			{
				// BeforeFileDeleted is raised before the delete so that handlers can still read
				// the file.
				if (fileUploadedSuccess && File.Exists(fileName))
				{
					try
					{
						FireBeforeFileDeleted(fileName);
						File.Delete(fileName);
                        this._logger.Info($"DeviceSync file deleted: {fileName}");
                    }
					catch (Exception ex)
					{
						this._logger.Error("Failed to remove file during DeviceSync: " + ex?.ToString());
					}
				}

				if (!fileUploadedSuccess)
				{
					this._logger.Error($"File {fileName} was not uploaded, see previous errors");
				}
			}
		}

		private void HandleRejectedFile(string fileName, string outputDir)
		{
			try
			{
				// An empty outputDir means the file stays in place to be retried.
				if (!string.IsNullOrEmpty(outputDir))
				{
					if (!Directory.Exists(Path.Combine(_directory, outputDir)))
						Directory.CreateDirectory(Path.Combine(_directory, outputDir));

					var file = new FileInfo(fileName);

					string destinationFileName = Path.Combine(_directory, outputDir, file.Name);
					// An older file with the same name in the target folder is replaced, because
					// File.Move fails when the destination already exists.
					if (File.Exists(destinationFileName))
					{
						File.Delete(destinationFileName);
					}

                    File.Move(fileName, Path.Combine(_directory, outputDir, file.Name));
				}
			}
			catch (Exception ex)
			{
				this._logger.Error($"Could not move rejected {fileName}.");
				this._logger.Error(ex);
			}
		}


		/// <summary>
		/// Scans the directory for new json entries.
		/// </summary>
		private async Task ScanDirectoryAsync()
		{
			// Returns without scanning when no directory is set, when the directory does not
			// exist, or when a scan is already running.
			if (string.IsNullOrWhiteSpace(this._directory) || this.IsRunning || !Directory.Exists(this._directory))
			{
				return;
			}

			IEnumerable<string> files;
			IsRunning = true;
			// Reset before any work starts, so RunNowAsync callers block until the finally block
			// sets it again.
			_waitForComplete.Reset();

			try
			{
				var cancel = _cancelMonitoring?.Token ?? CancellationToken.None;

				// Catch exceptions that may occur when reading
				// the directory, specifically related to moving disks.
				{
					int fileCount = 0;
					// Lists only top-level *.json files; the conflicts and rejected subfolders are
					// not searched.
					files = Directory.GetFiles(this._directory, "*.json").AsEnumerable();
					files = FilterOnFileNameIsGuid(files);

					await Task.Run(async () =>
					{
						foreach (var file in files)
						{
							// fileCount is compared before it is incremented, so with 101 files
							// the warning fires at the 101st; _alreadyWarned keeps it from
							// recurring in later scans.
							if (!this._alreadyWarned && (fileCount++) > 99)
							{
								this._alreadyWarned = true;
								IssuePublisher.Warn("There are more than 100 unpublished statistic records, please verify that you have permission to upload them.");
							}

							// Files are uploaded one after another, not in parallel.
							await this.UploadFileAsync(file);
						}
					}, cancel);
				}
			}
			catch (TaskCanceledException)
			{
			}
			catch (Exception ex)
			{
				this._logger.Error(ex);
			}
			finally
			{
				// Runs even after errors or cancellation, so IsRunning does not stay set and
				// waiters are released.
				IsRunning = false;
				_waitForComplete.Set();
			}
		}

		/// <summary>
		/// Filters on file names made of a guid followed by the file extension.
		/// </summary>
		/// <param name="files">the files to filter</param>
		/// <returns>the list of filtered fils</returns>
		private IEnumerable<string> FilterOnFileNameIsGuid(IEnumerable<string> files)
		{
			List<string> matchedFiles = new List<string>();

			foreach (string file in files)
			{
				var fileInfo = new FileInfo(file);
				// 41 characters is a 36-character hyphenated GUID plus ".json", and five
				// hyphen-separated parts match its layout; the characters themselves are not
				// checked, so any 41-character name with four hyphens passes.
				if (fileInfo.Name.Length == 41 && fileInfo.Name.Split('-').Length == 5)
				{
					matchedFiles.Add(file);
				}
			}

			return matchedFiles;
		}

		/// <summary>
		/// Uploads resources of a document and replaces any local reference to them with their remote location.
		/// </summary>
		/// <param name="container">the document.</param>
		private async Task UploadResourceFilesAsync(IResourceContainer container, string path)
		{
			// Resource upload is skipped when no container was obtained or it is a
			// MockBlobContainer; the record then keeps its local paths and is not rewritten.
			if (this._blobContainer == null || this._blobContainer is MockBlobContainer)
			{
				return;
			}

			var uploadedResources = new Dictionary<string, Dictionary<string, Uri>>();
			var deletedResources = new List<KeyValuePair<string, string>>();

			if (container.Resources != null)
			{
				foreach (var group in container.Resources)
				{
					uploadedResources.Add(group.Key, new Dictionary<string, Uri>());

					foreach (var resource in group.Value)
					{
						try
						{
							var fileName = resource.Value;

							// Values starting with http in any letter case count as already
							// remote, which is how a record rewritten by an earlier attempt avoids
							// a second upload.
							if (fileName.ToLower().StartsWith("http"))
							{
								// We do not upload if this resource is a URI already.
								continue;
							}

							Stream content = null;
							if (File.Exists(fileName))
							{
								content = File.Open(fileName, FileMode.OpenOrCreate);
							}
							else
							{
								// A missing local file is dropped from the record afterwards
								// instead of failing the whole upload.
								this._logger.Warn($"Log {resource.Value} was not uploaded, the file did not exist.");
								deletedResources.Add(new KeyValuePair<string, string>(group.Key, resource.Key));
								continue;
							}

							// For a record named R, group logs, key main and file run.txt, the
							// blob name is R.logs.main.txt.
							var blobName = $"{container.GetFilenameWithoutExtension()}.{group.Key}.{resource.Key}{Path.GetExtension(fileName)}";
							Uri uri;
							try
							{
								uri = await this._blobContainer.UploadAsync(blobName, content);
							}
							finally
							{
								// The stream is closed before the local file is deleted below.
								content.Close();
							}
							uploadedResources[group.Key].Add(resource.Key, uri);
							FireBeforeFileDeleted(fileName);
							// The local file is deleted right after its upload, before the record
							// itself is sent.
							File.Delete(fileName);
						}
						catch (Exception ex)
						{
							// A failed resource is logged and skipped; the others still upload,
							// and its local path stays in the record.
							this.LatestException = ex;
							this._logger.Error(ex);
						}
					}
				}
			}

			// Replace resource file paths with uris, or in case of errors, remove invalid paths
			foreach (var g in uploadedResources)
			{
				foreach (var uriItem in g.Value)
				{
					container.SetResourceUri(g.Key, uriItem.Key, uriItem.Value);
				}
			}

			foreach (var d in deletedResources)
			{
				container.Resources?[d.Key].Remove(d.Value);
			}

			// Writing the updated record back matters because the uploaded local files are already
			// deleted: if sending fails, the retried file holds URIs instead of paths to files
			// that no longer exist.
			await File.WriteAllTextAsync(path, container.ToJson());
		}

		/// <summary>
		/// These helpers raise their events with a null sender and the file path as the argument.
		/// </summary>
		private void FireBeforeFileDeleted(string e)
		{
			BeforeFileDeleted?.Invoke(null, e);
		}

		private void FireFileRejected(string e)
		{
			FileRejected?.Invoke(null, e);
		}

		private void FireFileConflict(string e)
		{
			FileConflict?.Invoke(null, e);
		}

	}

    public static class DictionaryExtensions
    {
		/// <summary>
		/// Returns default(T) when the key is absent; otherwise converts the token with
		/// ToObject&lt;T&gt;.
		/// </summary>
		public static T Get<T>(this Dictionary<string, JToken> dict, string key)
		{
			return dict.ContainsKey(key) ? dict[key].ToObject<T>() : default;
		}
    }
}
