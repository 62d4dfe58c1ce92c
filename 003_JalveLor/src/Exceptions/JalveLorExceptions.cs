using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalveLor.Exceptions
{

    /// <summary>
    /// TestSuiteException
    /// </summary>
    public class TestSuiteException : JalveLorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestSuiteException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        public TestSuiteException(string msg) : base(msg)
        {
        } //TestSuiteException
    }

    /// <summary>
    /// Exception for argument errors.
    /// </summary>
    public class JalveLorArgumentException : JalveLorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorArgumentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="paramName">Name of the param.</param>
        public JalveLorArgumentException(string message, string paramName = null)
            : base(message)
        {
            ParamName = paramName;
        }

        /// <summary>
        /// Gets or sets the parameter that raised the exception.
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParamName { get; set; }
    }

    /// <summary>
    /// Exception for setup errors.
    /// </summary>
    public class JalveLorDiscoverAndConnectFailedException : JalveLorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorDiscoverAndConnectFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public JalveLorDiscoverAndConnectFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Exception for HTTP responses that carry no content.
    /// </summary>
    public class JalveLorHttpContentEmptyException : JalveLorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorHttpContentEmptyException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        public JalveLorHttpContentEmptyException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// Exception representing an HTTP Errors.
    /// </summary>
    public class JalveLorHttpException : JalveLorException
    {
        private readonly string _internalMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorHttpException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="relevantHeaders"></param>
        public JalveLorHttpException(string msg, HttpStatusCode? statusCode = null, IEnumerable<KeyValuePair<string, IEnumerable<string>>> relevantHeaders = null)
        {
            // The message is built once here and returned by the Message override. For example,
            // with status 404 it reads "msg\nStatus Code: 404 NotFound", followed by one line per
            // header.
            _internalMessage = msg;
            StatusCode = statusCode;

            if (statusCode != null)
            {
                _internalMessage += $"\nStatus Code: {(int)statusCode} {statusCode}";
            }

            if (!string.IsNullOrEmpty(RequestId))
            {
                _internalMessage += "\nRequest ID: " + RequestId;
            }

            if (relevantHeaders != null)
            {
                foreach (var item in relevantHeaders)
                {
                    // A header with several values is joined onto one line, for example "X-A: 1,
                    // 2".
                    _internalMessage += $"\n{item.Key}: {string.Join(", ", item.Value)}";
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorHttpException"/> class.
        /// </summary>
        /// <param name="responseMessage">The response message.</param>
        public JalveLorHttpException(HttpResponseMessage responseMessage) : this(responseMessage.ReasonPhrase ?? "unknown", responseMessage.StatusCode)
        {
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public HttpStatusCode? StatusCode { get; private set; }

        /// <summary>
        /// Gets or sets the request id.
        /// </summary>
        /// <value>
        /// The request id.
        /// </value>
        public string RequestId { get; private set; }

        /// <inheritdoc />
        public override string Message => _internalMessage;

        /// <summary>
        /// Reads the response body. An empty body falls back to ReasonPhrase, and only a non-empty
        /// body is searched for a request ID.
        /// </summary>
        internal static async Task<JalveLorHttpException> CreateFromResponseAsync(HttpResponseMessage response)
        {
            string requestId = null;
            string responseContent = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseContent))
            {
                responseContent = response.ReasonPhrase;
            }
            else
            {
                requestId = ExtractRequestId(responseContent);
            }

            // ReasonPhrase can itself be null, so a placeholder keeps the message non-null.
            if (responseContent == null)
            {
                responseContent = "<no message>";
            }

            // Only headers starting with "X-" are kept, compared case-insensitively.
            var relevantHeaders = response.Headers.Where(h => h.Key.StartsWith("X-", StringComparison.InvariantCultureIgnoreCase));

            return new JalveLorHttpException(responseContent, response.StatusCode, relevantHeaders)
            {
                RequestId = requestId
            };
        }
        /// <summary>
        /// For example, "Bad Request (Request ID: abc)" gives "abc". It returns null when the
        /// marker is missing or no ')' follows it.
        /// </summary>
        private static string ExtractRequestId(string message)
        {
            if (message == null)
            {
                return null;
            }

            // Gets request id from for example: Bad Request (Request ID: 2b7c4c73-d4a7-4bc4-b4e5-28a7d1b42169)
            var mark = message.IndexOf("Request ID:", StringComparison.InvariantCultureIgnoreCase);
            if (mark == -1)
            {
                return null;
            }

            // The search for ')' starts after the marker, so an earlier ')' in the message is
            // ignored.
            var beginGuid = mark + "Request ID:".Length;
            var endGuid = message.IndexOf(')', beginGuid);
            if (endGuid == -1)
            {
                return null;
            }

            return message.Substring(beginGuid, endGuid - beginGuid).Trim();
        }
    }

    /// <summary>
    /// General exception for RalretraCpms Legacy
    /// </summary>
    public class JalveLorInvalidOperationException : JalveLorException
    {
        /// <summary>
        /// General exception for RalretraCpms Legacy
        /// </summary>
        /// <param name="msg">The message.</param>
        public JalveLorInvalidOperationException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// SoftwareType not supported exception for RalretraCpms Legacy
    /// </summary>
    public class JalveLorSoftwareTypeNotSupportedException : JalveLorException
    {
        /// <summary>
        /// SoftwareType not supported exception for RalretraCpms Legacy
        /// </summary>
        /// <param name="msg">The message.</param>
        public JalveLorSoftwareTypeNotSupportedException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// An exception that is thrown when an operation is cancelled.
    /// </summary>
    public class JalveLorTaskCanceledException : TaskCanceledException
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorTaskCanceledException"/> class with default parameter values.
        /// </summary>
        public JalveLorTaskCanceledException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalveLorTaskCanceledException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        public JalveLorTaskCanceledException(string message)
            : base(message)
        {

        }
    }

    /// <summary>
    /// Exception for USB errors of JalveLor.DeviceComm
    /// </summary>
    public class JalveLorUsbException : JalveLorException
    {
        /// <summary>
        /// Exception for USB errors of JalveLor.DeviceComm
        /// </summary>
        /// <param name="msg">The message.</param>
        public JalveLorUsbException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// Exception Handling for User Profiles of JalveLor.DeviceComm Legacy
    /// </summary>
    public class JalveLorUserProfileException : JalveLorException
    {
        /// <summary>
        /// Exception Handling for User Profiles of JalveLor.DeviceComm Legacy
        /// </summary>
        /// <param name="msg">The message.</param>
        public JalveLorUserProfileException(string msg) : base(msg)
        {
        }
    }
}
