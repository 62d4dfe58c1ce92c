using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
	/// <summary>
	/// Extension methods that attach the caller's credentials and an application identifier header
	/// to outgoing requests before sending them.
	/// </summary>
	public static class HttpClientExtensions
	{
		public const string ApplicationIdentifierHeader = "X-Landelio-AppId";

		public static string ApplicationIdentifier { get; set; }

		/// <summary>
		/// Set after the first detection attempt, whether it succeeded or threw, so detection runs
		/// at most once per process.
		/// </summary>
		internal static bool AttemptedApplicationIdentifierDetection { get; set; }

		public static void AddUserProfileHeaders(this HttpRequestMessage httpRequestMessage, IUserCredentials userCredentials)
		{
			HttpAuthorizer.AddAuthorizationOptions(httpRequestMessage, userCredentials);
		}

		/// <summary>
		/// Credentials are added before the app id header, and the request message is mutated in
		/// place, so a message should not be sent through here twice.
		/// </summary>
		public static Task<HttpResponseMessage> SendWithUserCredentialsAsync(this HttpClient client, HttpRequestMessage httpRequestMessage, IUserCredentials userCredentials, CancellationToken cancellationToken)
		{
			httpRequestMessage.AddUserProfileHeaders(userCredentials);

			httpRequestMessage.TryAddAppIdHeader();

			return client.SendAsync(httpRequestMessage, cancellationToken);
		}

		/// <summary>
		/// Sends GET request to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static async Task<HttpResponseMessage> GetWithUserCredentialsAsync(this HttpClient client, string url, IUserCredentials userCredentials, CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
			return await client.SendWithUserCredentialsAsync(request, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends POST request to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static async Task<HttpResponseMessage> PostWithCredentialsAsync(this HttpClient client, string url, HttpContent content, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
			{
				Content = content
			};

			return await client.SendWithUserCredentialsAsync(request, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends PATCH request to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static async Task<HttpResponseMessage> PatchWithCredentialsAsync(this HttpClient client, string url, HttpContent content, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
			{
				Content = content
			};

			return await client.SendWithUserCredentialsAsync(request, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends POST request with serialized JSON from specified object to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static Task<HttpResponseMessage> PostJsonWithCredentialsAsync(this HttpClient client, string url, object data, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpContent content = CreateJsonStringContent(data);
			return client.PostWithCredentialsAsync(url, content, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends PATCH request with serialized JSON from specified object to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static Task<HttpResponseMessage> PatchJsonWithCredentialsAsync(this HttpClient client, string url, object data, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpContent content = CreateJsonStringContent(data);
			return client.PatchWithCredentialsAsync(url, content, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends PUT request with serialized JSON from specified object to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static Task<HttpResponseMessage> PutJsonWithCredentialsAsync(this HttpClient client, string url, object data, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpContent content = CreateJsonStringContent(data);
			return client.PutWithUserCredentialsAsync(url, content, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends DELETE request to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static async Task<HttpResponseMessage> DeleteWithUserCredentialsAsync(this HttpClient client, string url, IUserCredentials userCredentials, CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url);
			return await client.SendWithUserCredentialsAsync(request, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends PUT request to specified URL with required headers for issuer, user and access token.
		/// </summary>
		public static async Task<HttpResponseMessage> PutWithUserCredentialsAsync(this HttpClient client, string url, HttpContent content, IUserCredentials userCredentials,
			CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, url)
			{
				Content = content
			};

			return await client.SendWithUserCredentialsAsync(request, userCredentials, cancellationToken);
		}

		/// <summary>
		/// Sends without the app id header and reads headers only, so the caller owns the returned
		/// stream and must dispose it. A non-success status throws HttpRequestException.
		/// </summary>
		public static async Task<Stream> GetStreamWithUserCredentialsAsync(this HttpClient client, string url, IUserCredentials userCredentials, CancellationToken cancellationToken)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
			request.AddUserProfileHeaders(userCredentials);

			HttpResponseMessage httpResponseMessage = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
			httpResponseMessage.EnsureSuccessStatusCode();

			return await httpResponseMessage.Content.ReadAsStreamAsync();
		}

		/// <summary>
		/// Adds the identifier header only when one is known. An explicitly set
		/// ApplicationIdentifier is never overwritten by detection.
		/// </summary>
		internal static void TryAddAppIdHeader(this HttpRequestMessage httpRequestMessage)
		{
			if (string.IsNullOrEmpty(ApplicationIdentifier) && !AttemptedApplicationIdentifierDetection)
			{
				try
				{
					// GetEntryAssembly can return null, for example under some hosts; the
					// resulting exception is swallowed and the header is then left off.
					Assembly assembly = Assembly.GetEntryAssembly();
					Version version = assembly.GetName().Version;
					ApplicationIdentifier = $"{assembly.GetName().Name}/{version}";
				}
				catch (Exception)
				{
				}
				finally
				{
					AttemptedApplicationIdentifierDetection = true;
				}
			}

			if (!string.IsNullOrEmpty(ApplicationIdentifier))
			{
				// Headers.Add throws if the header is already present, so a request reaching this
				// method a second time fails here.
				httpRequestMessage.Headers.Add(ApplicationIdentifierHeader, ApplicationIdentifier);
			}
		}

		private static HttpContent CreateJsonStringContent(object data)
		{
			HttpContent content;
			// A null payload is sent as an empty body with no JSON content type instead of the
			// JSON literal null.
			if (data != null)
			{
				content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			}
			else
			{
				content = new StringContent("", Encoding.UTF8);
			}

			return content;
		}

		/// <summary>
		/// Replaceable so callers can change how authorization headers are built for every request.
		/// </summary>
		public static HttpAuthorizer HttpAuthorizer { get; set; } = new HttpAuthorizer();
	}
}
