using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.MowerCycle.Models;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.Cloud.MowerCycle;

/// <summary>
/// API for communicating with the MowerCycle Azure service.
/// </summary>
public static class MowerCycleService
{
	/// <summary>
	/// Base URL of the MowerCycle service.
	/// </summary>
	public const string LiveUrl = "https://cloud-gateway.example/mowercycle";
	
	/// <summary>
	/// Base URL of the Dev MowerCycle service
	/// </summary>
	public const string DevUrl = "https://cloud-gateway.example/mowercycle-dev";

	private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
	private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

	/// <summary>
	/// URL to use when accessing the Azure service. Can be changed through the <see cref="Initialize"/> method.
	/// </summary>
	private static string _serviceUrl = LiveUrl;

	/// <summary>
	/// Configures the Azure service URL that is used when accessing the service.
	/// </summary>
	/// <param name="url">The base URL to use. 
	/// If no value is given the default 'LiveUrl' will be used.</param>
	public static void Initialize(string? url = null)
	{
		// Unlike the MowerMaster service, no trailing slash is trimmed here, so a URL ending in
		// "/" yields "//mowercycle" in every request path.
		_serviceUrl = url ?? LiveUrl;
	}

	/// <summary>
	/// Retrieves a list of MowerCycle data package links for a specified mower within a date range.   
	/// </summary>
	/// <param name="serialNumber">The mower serial number of which to retrieve data packages for.</param>
	/// <param name="cancellationToken"> The cancellation token for the async HTTP request. </param>
	/// <param name="fromDate">The date at which retrieval begins</param>
	/// <param name="endDate">The date at which retrieval ends</param>
	/// <param name="throwException">If true, then all caught exceptions are rethrown, otherwise they are caught and logged and then null is returned</param>
	/// <returns>A task that will return a list of strings.</returns>
	public static async Task<List<string>?> GetMowerCycleFileLinks(
		uint serialNumber,
		DateTime fromDate,
		DateTime endDate,
		UserProfile userProfile,
		CancellationToken cancellationToken,
		bool throwException = false)
	{
		try
		{
			string url =
				$"{_serviceUrl}" +
				$"/mowercycle" +
				$"/getfiles" +
				$"?serialNumber={serialNumber}" +
				$"&startTimestamp={fromDate.ConvertToUnixTimeStamp()}" +
				$"&endTimestamp={endDate.ConvertToUnixTimeStamp()}";

			HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

			// When the status is success but the body is blank and throwException is false,
			// control falls through to the non-success branch below. That logs a second error with
			// the reason phrase, then null is returned.
			if (response.IsSuccessStatusCode)
			{
				var stringContent = await response.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(stringContent))
				{
					return JsonConvert.DeserializeObject<List<string>>(stringContent);
				}
				else
				{
					if (throwException)
						throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
					else
						_logger.Error($"Response content was empty from {url}");
				}
			}
			// When throwException is set, this exception is also caught by the handler below,
			// logged there, and rethrown.
			if (throwException)
				throw new JalveLorHttpException(
					msg: $"Got non-success status code when trying to get {nameof(GetMowerCycleFileLinks)}",
					statusCode: response.StatusCode);
			else
				_logger.Error(
					"Got error when trying to get mower cycle links. " +
					response.ReasonPhrase);
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			if (throwException)
				throw;
		}

		return null;
	}

	/// <summary>
	/// Retrieves a list of MowerCycle data package links from the given list of file paths.
	/// </summary>
	/// <param name="filePaths">The list of file paths to get urls for.</param>
	/// <param name="cancellationToken"> The cancellation token for the async HTTP request. </param>
	/// <param name="throwException">If true, then all caught exceptions are rethrown, otherwise they are caught and logged and then null is returned</param>
	/// <returns>A task taht will return a list of URLs if successful, otherwise null.</returns>
	public static async Task<List<string>?> GetMowerCycleFileLinksByFilePaths(
		List<string> filePaths,
		UserProfile userProfile,
		CancellationToken cancellationToken,
		bool throwException = false)
	{
		try
		{
			string url = _serviceUrl + "/mowercycle/GetFilesByFilePaths";

			HttpResponseMessage response
				= await _client.PostJsonWithCredentialsAsync(url, filePaths, userProfile, cancellationToken);

			if (response.IsSuccessStatusCode)
			{
				var stringContent = await response.Content.ReadAsStringAsync();

				// A blank body with a success status falls through to the status-code error below,
				// so it is logged twice when exceptions are suppressed.
				if (!string.IsNullOrWhiteSpace(stringContent))
				{
					return JsonConvert.DeserializeObject<List<string>>(stringContent);
				}
				else
				{
					if (throwException)
						throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
					else
						_logger.Error($"Response content was empty from {url}");
				}
			}
			if (throwException)
				throw new JalveLorHttpException(
					msg: $"Got non-success status code when trying to get {nameof(GetMowerCycleFileLinksByFilePaths)}",
					statusCode: response.StatusCode);
			else
				_logger.Error(
					"Got error when trying to get mower cycle links by list from file paths. " +
					response.ReasonPhrase);
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			if (throwException)
				throw;
		}

		return null;
	}

	/// <summary>
	/// Retrieve the latest mower cycle metadata records.
	/// </summary>
	/// <param name="serialNumber">A mower serial number.</param>
	/// <param name="userProfile">The authentication user profile to use for the request.</param>
	/// <param name="cancellationToken"> The cancellation token for the async HTTP request. </param>
	/// <param name="count">The number of records to retrieve. Defaults to 100.</param>
	/// <param name="fromDate">If not null, then retrieval begins from last moment the specified date</param>
	/// <param name="endDate">If not null, then retrieval ends at the specified date</param>
	/// <param name="throwException">If true, then all caught exceptions are rethrown, otherwise they are caught and logged and then null is returned</param>
	/// <returns>Returns latest mower cycle metadata records for a mower with a matching serial number.</returns>
	public static async Task<List<MowerCycleMetadata>?> GetMowerCycleMetadataRecords(
		uint serialNumber,
		UserProfile userProfile,
		CancellationToken cancellationToken,
		int? count = null,
		DateTime? fromDate = null,
		DateTime? endDate = null,
		bool throwException = false)
	{
		// count, fromDate and endDate are appended as query parameters only when given, so the
		// service applies its own defaults for any that are omitted.
		try
		{
			string url = $"{_serviceUrl}/mowercycle/GetMetadataRecords?serialNumber={serialNumber}";
			if (count != null)
			{
				url += $"&count={count}";
			}

			if (fromDate != null)
			{
				// This uses ToUnixTimeStamp, while GetMowerCycleFileLinks uses
				// ConvertToUnixTimeStamp for the same query parameters.
				url += $"&startTimestamp={fromDate.Value.ToUnixTimeStamp()}";
			}

			if (endDate != null)
			{
				url += $"&endTimestamp={endDate.Value.ToUnixTimeStamp()}";
			}

			HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

			if (response.IsSuccessStatusCode)
			{
				string json = await response.Content.ReadAsStringAsync();
				// This throws even when throwException is false. The catch below then logs it and
				// returns null, so the caller sees the same result as for other failures.
				if (string.IsNullOrEmpty(json))
					throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
				return JsonConvert.DeserializeObject<List<MowerCycleMetadata>>(json);
			}
			if (throwException)
				throw new JalveLorHttpException(
					msg: $"Got non-success status code when trying to get {nameof(GetMowerCycleMetadataRecords)}",
					statusCode: response.StatusCode);
			else
				_logger.Error(
					"Got error when trying to get mower cycle metadata records. " +
					response.ReasonPhrase);
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			if (throwException)
				throw;
		}

		return null;
	}

	/// <summary>
	/// Retrieves the time range of the recorded mower cycle data for a mower.
	/// </summary>
	public static async Task<MowerCycleTimeRange?> GetMowerCycleTimeRange(
		uint serialNumber,
		UserProfile userProfile,
		CancellationToken cancellationToken,
		bool throwException = false
	)
	{
		try
		{
			var url = $"{_serviceUrl}/mowercycle/GetTimeRangeForMower?serialNumber={serialNumber}";
			HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
			if (response.IsSuccessStatusCode)
			{
				var stringContent = await response.Content.ReadAsStringAsync();
				// A whitespace-only body counts as empty. If throwException is false it is logged
				// here and again as a status error below.
				if (!string.IsNullOrWhiteSpace(stringContent))
				{
					return JsonConvert.DeserializeObject<MowerCycleTimeRange>(stringContent);
				}
				else
				{
					if (throwException)
						throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
					else
						_logger.Error($"Response content was empty from {url}");
				}
			}
			if (throwException)
				throw new JalveLorHttpException(
					msg: $"Got non-success status code when trying to get {nameof(GetMowerCycleTimeRange)}",
					statusCode: response.StatusCode);
			else
				_logger.Error(
					"Got error when trying to get mower cycle time range. " +
					response.ReasonPhrase);
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			if (throwException)
				throw;
		}

		return null;
	}

	/// <summary>
	/// Retrieves a list of serial numbers from the passed collection of serial numbers that have any recorded sessions (data packages).
	/// </summary>
	/// <param name="serialNumbers">List of serial numbers to check if they have any data</param>
	public static async Task<IEnumerable<uint>?> GetSerialNumbersWithMowerCycleDataAsync(
		IEnumerable<uint> serialNumbers,
		UserProfile userProfile,
		CancellationToken cancellationToken,
		bool throwException = false)
	{
		try
		{
			// The serial numbers are sent as a JSON array in the request body rather than in the
			// query string, so the URL length does not grow with the list.
			var jsonContent = new StringContent(
				JsonConvert.SerializeObject(serialNumbers),
				Encoding.UTF8,
				"application/json");

			var url = _serviceUrl + "/mowercycle/GetSerialNumbersWithMowerCycleData";
			HttpResponseMessage response = await _client.PostWithCredentialsAsync(url, jsonContent, userProfile, cancellationToken);

			if (response.IsSuccessStatusCode)
			{
				var stringContent = await response.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(stringContent))
				{
					return JsonConvert.DeserializeObject<IEnumerable<uint>>(stringContent);
				}
				else
				{
					if (throwException)
						throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
					else
						_logger.Error($"Response content was empty from {url}");
				}
			}
			// The log text below says "time range" although this method checks serial numbers for
			// data.
			if (throwException)
				throw new JalveLorHttpException(
					msg: $"Got non-success status code when trying to get {nameof(GetSerialNumbersWithMowerCycleDataAsync)}",
					statusCode: response.StatusCode);
			else
				_logger.Error(
					"Got error when trying to get mower cycle time range. " +
					response.ReasonPhrase);
		}
		catch (Exception ex)
		{
			_logger.Error(ex);
			if (throwException)
				throw;
		}

		return null;
	}
}
