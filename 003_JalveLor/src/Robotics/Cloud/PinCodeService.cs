/*
 * Calls the pin code endpoint with a user's credentials to turn an encrypted pin and a serial
 * number into a PinCodeResponseModel. The base URL is shared static state that SetUrl can replace.
 * LoadFromFile separately reads a product catalog JSON file from disk.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NLog;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
	public static class PinCodeService
	{
		public const string RequiredRole = "autocheck";

		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

		private static string _url = "https://cloud-api.example/pincode/";

		public static ProductCatalogModel LoadFromFile(string registryFileName)
		{
			return JsonConvert.DeserializeObject<ProductCatalogModel>(File.ReadAllText(registryFileName));
		}

		public static void SetUrl(string url)
		{
			// A blank or non-absolute URL is ignored and the previous one kept. A trailing slash
			// is ensured because DecryptPin appends path segments directly, e.g. a base ending in
			// /pin becomes /pin/.
			if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri result))
			{
				_url = result.ToString();
				_url = _url.EndsWith("/") ? _url : _url + "/";
			}
		}

		/// <summary>
		/// Decrypt a pin code with the service
		/// Claims and roles - autocheck.read
		/// </summary>
		/// <param name="user">UserProfile</param>
		public static async Task<PinCodeResponseModel> DecryptPin(UserProfile user, string encryptedPin, string serialnumber, CancellationToken cancellationToken)
		{
			// The role check runs before the try block, so a missing read role throws without
			// being logged here.
			UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

			try
			{
				HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(_url + encryptedPin + "/" + serialnumber, user, cancellationToken);

				// Any status is read the same way: a body is deserialized whatever the status, and
				// only an empty or whitespace body raises an exception.
				string stringResponse = await response.Content.ReadAsStringAsync();

				if (string.IsNullOrWhiteSpace(stringResponse))
				{
					throw new JalveLorHttpContentEmptyException("Content was empty");
				}

				return JsonConvert.DeserializeObject<PinCodeResponseModel>(stringResponse);
			}
			catch (Exception e)
			{
				// Every failure inside the try, including the empty-content case, is logged and
				// then rethrown with its original stack trace.
				_log?.Error(e);
				throw;
			}
		}
	}
}
