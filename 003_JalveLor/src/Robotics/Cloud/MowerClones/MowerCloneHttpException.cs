/*
 * Exception that carries the HTTP status code of a failed clone request, with the response body as
 * its message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud.MowerClones;

public class MowerCloneHttpException : JalveLorException
{
	public MowerCloneHttpException(HttpStatusCode statusCode, string errorMessage) : base(errorMessage)
	{
		StatusCode = statusCode;
	}

	public HttpStatusCode StatusCode { get; }

	/// <summary>
	/// Returns the exception rather than throwing it, so the caller decides whether to throw. The
	/// response body is read in full to form the message.
	/// </summary>
	public static async Task<Exception> CreateFromHttpResponse(HttpResponseMessage httpResponseMessage)
	{
		string message = await httpResponseMessage.Content.ReadAsStringAsync();
		return new MowerCloneHttpException(statusCode: httpResponseMessage.StatusCode, message);
	}
}
