/*
 * Builds one shared HttpClient on the first GetInstance call and returns that same object on every
 * later call. The proxy flag and DelegatingHandler therefore only take effect if they are set
 * before that first call. The file also adds a header helper that replaces any existing value for
 * a name.
 */
using System;
using System.Net.Http;
using NLog;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud
{
    public static class HttpClientSingleton
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static HttpClient _instance = null;

        private static bool _useProxy = false;

        public static DelegatingHandler DelegatingHandler { get; set; } = null;

        public static void EnableProxy()
        {
            _logger.Info("Enabled proxy");

            _useProxy = true;
        }

        public static HttpClient GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            // Proxy and a custom handler cannot both be used. If both are set, the method throws
            // and caches no instance, so every later call throws again until the handler is
            // cleared.
            if (_useProxy)
			{
				if (DelegatingHandler != null)
				{
					throw new JalveLorException("Cannot use DelegatingHandler at the same time as proxy");
				}

				_instance = TryGetProxyClient();
            }
            else
            {
				_instance = DelegatingHandler == null ? new HttpClient() : new HttpClient(DelegatingHandler);
			}

            return _instance;
        }

		/// <summary>
		/// All existing values for the name are removed before adding, so the header ends with
		/// exactly this one value rather than an appended list.
		/// </summary>
		public static void AddOrReplace(this System.Net.Http.Headers.HttpRequestHeaders headers, string name, string value)
		{
			if (headers.Contains(name))
			{
				headers.Remove(name);
			}

			headers.Add(name, value);
		}

        private static HttpClient TryGetProxyClient()
        {
            _logger.Warn("Getting a proxy client is not supported for non-NET471 platforms");
            return new HttpClient();
		}
    }
}
