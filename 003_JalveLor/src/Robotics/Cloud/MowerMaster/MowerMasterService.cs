using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.MowerMaster;

/// <summary>
/// API for communicating with the MowerMaster service on Azure.
/// </summary>
public static class MowerMasterService
{
	/// <summary>
	/// Base URL of the live MowerMaster service.
	/// </summary>
	public const string LiveUrl = "https://cloud-gateway.example/mowermaster-proxy";

	private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
	private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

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
		// A null URL falls back to the live service, and a trailing slash is trimmed so that
		// appending "/serial" does not give a double slash.
		_serviceUrl = url ?? LiveUrl;
		_serviceUrl = _serviceUrl.TrimEnd('/');
	}

	/// <summary>
	/// Any failure, including a non-success status, is logged. The method then returns null unless
	/// throwException is set, in which case the original exception is rethrown.
	/// </summary>
	public static async Task<List<MowerMasterModel>?> GetMowerMasterDataBySerialNumber(int serialNumber, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
	{
		try
		{
			var url = $"{_serviceUrl}/{serialNumber}";
			var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
			// Turns a non-success status into an exception so it goes through the same catch path
			// as network errors.
			response.EnsureSuccessStatusCode();
			var content = (await response.Content.ReadAsStreamAsync()).DeserializeJsonStream<List<MowerMasterModel>>();
			return content;
		}
		catch (Exception e)
		{
			_logger.Error(e);
			if (throwException)
				throw;
		}

		return null;
	}
}
