/*
 * Response helpers that turn a non-success status into an exception built from the response, or
 * read the body as text or as a stream with an optional cancellation token.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud
{
	internal static class HttpResponseMessageExtensions
	{
		public static async Task AssertSuccessfulResponseAsync(this HttpResponseMessage response)
		{
			if (!response.IsSuccessStatusCode)
			{
				// The exception is built asynchronously from the response before it is thrown. A
				// success status returns without touching the body.
				throw await JalveLorHttpException.CreateFromResponseAsync(response);
			}
		}

		public static async Task<string> ReadBodyAsStringAsync(this HttpResponseMessage response, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await response.Content.ReadAsStringAsync(cancellationToken);
		}

		public static async Task<Stream> ReadBodyAsStreamAsync(this HttpResponseMessage response, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await response.Content.ReadAsStreamAsync(cancellationToken);
		}
	}
}
