using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.LandelioCare;

namespace JalveLor.Robotics.Cloud
{
	/// <summary>
	/// Every call returns null or false on any failure and logs it instead of throwing, so callers
	/// cannot tell a non-success status apart from a network or parse error.
	/// </summary>
	public static class LandelioCareProxyService
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Captured on first use of this class, so HttpClientSingleton settings must be configured
		/// before then.
		/// </summary>
		private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

		private static string _baseUrl = "https://cloud-api.example/landeliocareproxy";

		/// <summary>
		/// Taken as given with no validation; a trailing slash would produce a double slash in
		/// request paths.
		/// </summary>
		public static void SetUrl(string url)
		{
			_baseUrl = url;
		}

		/// <summary>
		/// List service items for a product
		///
		/// Claims and roles - None
		/// </summary>
		/// <param name="user">UserProfile</param>
		/// <param name="serialNumber">Id of the mower</param>
		/// <param name="cancel">Cancel this request.</param>
		/// <returns>ServiceRecordResponse</returns>
		public static async Task<ServiceRecordResponse> GetServiceItemsAsync(UserProfile user, uint serialNumber, CancellationToken cancel)
		{
			try
			{
				// The serial number is the last path segment, for example ".../ServiceItem/12345".
				HttpResponseMessage response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/ServiceItem/{serialNumber}", user, cancel);
				if (!response.IsSuccessStatusCode)
				{
					return null;
				}

				// Reads without the cancellation token, so cancellation only applies to sending
				// the request.
				string stringResponse = await response.Content.ReadAsStringAsync();

				return JsonConvert.DeserializeObject<ServiceRecordResponse>(stringResponse);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Get the service level for a product
		///
		/// Claims and roles - None
		/// </summary>
		/// <param name="serialNumber">Id of the mower</param>
		/// <param name="cancel">Cancel this request.</param>
		/// <returns>ServiceLevelResponse</returns>
		public static async Task<ServiceLevelResponse> GetServiceLevelAsync(UserProfile user, uint serialNumber, string language, CancellationToken cancel)
		{
			try
			{
				// The language is inserted into the path unescaped, so it must be a valid path
				// segment such as "en".
				HttpResponseMessage response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/ServiceLevel/{serialNumber}/{language}", user, cancel);
				if (!response.IsSuccessStatusCode)
				{
					return null;
				}

				string stringResponse = await response.Content.ReadAsStringAsync();
				return JsonConvert.DeserializeObject<ServiceLevelResponse>(stringResponse);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Post a ServiceItem
		/// </summary>
		/// <param name="serialNumber">Serialnumber of the mower</param>
		/// <param name="item">ServiceRecord</param>
		/// <param name="cancel">Cancel this request.</param>
		/// <returns>True if the request succeeded</returns>
		public static async Task<bool> PostServiceItemAsync(UserProfile user, uint serialNumber, ServiceRecordRequest item, CancellationToken cancel)
		{
			try
			{
				// A null item serializes to the JSON literal null here, unlike the helpers that
				// send an empty body for null.
				StringContent queryString = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
				HttpResponseMessage response = await _client.PostWithCredentialsAsync($"{_baseUrl}/ServiceItem/{serialNumber}", queryString, user,
					cancel);
				return response.IsSuccessStatusCode;
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				return false;
			}
		}
	}
}
