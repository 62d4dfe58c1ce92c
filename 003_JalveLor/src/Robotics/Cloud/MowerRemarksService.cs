using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
	/// <summary>
	/// Returns null or false on failure and logs the cause rather than throwing.
	/// </summary>
	public static class MowerRemarksService
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

		private static string _baseUrl = "https://cloud-api.example/remarks";

		public static void SetUrl(string url)
		{
			_baseUrl = url;
		}

		/// <summary>
		/// Get remarks for a specific product.
		/// Security:
		/// Authentication required for access.
		/// Required role : Remarksv1.read
		/// </summary>
		/// <param name="cancel">Signal that can be used to cancel the call</param>		
		public static async Task<RemarksAPIResponse<IEnumerable<MowerRemark>>> GetRemarks(UserProfile user, string langCode, RemarksProductIdentity product, CancellationToken cancel)
		{
			try
			{
				// The language code is appended to the query unescaped, and the product identity
				// travels as the JSON body.
				var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "/?language=" + langCode, product, user, cancel);

				if (response.IsSuccessStatusCode)
				{
					var body = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<RemarksAPIResponse<IEnumerable<MowerRemark>>>(body);
				}
				else
				{
					return null;
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
				return null;
			}
		}

		/// <summary>
		/// Mark a remark as handled
		/// Security:
		/// Authentication required for access.
		/// Required role : Remarksv1.write
		/// </summary>
		/// <param name="cancel">Signal that can be used to cancel the call</param>		
		public static async Task<bool> HandleRemark(UserProfile user, uint serialNumber, Guid id, CancellationToken cancel)
		{
			try
			{
				string url = $"{_baseUrl}/{serialNumber}/handle/{id}";
				// A null content becomes a POST without a body.
				var response = await _client.PostWithCredentialsAsync(url, null, user, cancel);
				return response.IsSuccessStatusCode;
			}
			catch (Exception e)
			{
				_log.Error(e);
				return false;
			}
		}
	}

	/// <summary>
	/// Envelope returned by the remarks service, with the payload in Data and any messages in
	/// Errors.
	/// </summary>
	public class RemarksAPIResponse<T>
	{
		public T Data { get; set; }
		public List<string> Errors { get; set; }
	}

	/// <summary>
	/// Information about a mower remark suitable for presenting in a app
	/// </summary>
	public class MowerRemark
	{
		/// <summary>
		/// Unique identifier for a remark. Needed to mark it as handled
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Serial number for the mower the remark is associataed with
		/// </summary>
		public uint SerialNumber { get; set; }
				
		/// <summary>
		/// Predefined type for remark. Can be used to provide a default icon in an app
		/// </summary>
		public RemarkType Type { get; set; }
		
		/// <summary>
		/// Indicates if the remark has been handled/read by the customer
		/// </summary>
		public bool IsHandled { get; set; }

		/// <summary>
		/// Name of the action. Meant to be presented as a button in a app. Never null
		/// </summary>
		public string Action { get; set; }

		/// <summary>
		/// Message text shown as part of the remark. Null if no text is available
		/// </summary>		
		public string Description { get; set; }

		/// <summary>
		/// Point in time the remark was created
		/// </summary>
		public DateTime CreatedAt { get; set; }

		/// <summary>
		/// Point in time the reamkr was last changed/updated
		/// </summary>
		public DateTime UpdatedAt {  get; set; }
	}

	public class RemarksProductIdentity
	{
		public uint SerialNumber { get; set; }		
		public short DeviceType { get; set; }

		/// <summary>
		/// -1 and an empty string are the values sent when the caller does not set them.
		/// </summary>
		public short DeviceVariant { get; set; } = -1;
		public string ProductNumber { get; set; } = string.Empty;
	}
}
