/*
 * Posts a text message to a webhook address given at construction. It serializes a Payload to JSON
 * and sends it with the shared HttpClient. The string overload only packs its arguments into a
 * Payload and delegates to the Payload overload.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.Cloud.External
{
    [Obsolete("This class is obsolete")]
    public class SlackClient
    {
        private readonly Uri _uri;

        public SlackClient(string urlWithAccessToken)
        {
            // The Uri constructor throws if the address is null or not an absolute URI, so a bad
            // address fails here rather than when posting.
            _uri = new Uri(urlWithAccessToken);
        }

        public async Task PostAsync(string text, string username, string channel, CancellationToken cancel)
        {
            var payload = new Payload()
            {
                Channel = channel,
                Username = username,
                Text = text
            };
            await PostAsync(payload, cancel);
        }

        public async Task PostAsync(Payload payload, CancellationToken cancel)
        {
            string payloadJson = JsonConvert.SerializeObject(payload);
            HttpClient client = HttpClientSingleton.GetInstance();
            var data = new StringContent(payloadJson, Encoding.UTF8, "application/json");
            // The response status is not checked, so a rejected post still completes without an
            // exception. The cancel token can abort the send.
            await client.PostAsync(_uri, data, cancel);
        }
    }
}
