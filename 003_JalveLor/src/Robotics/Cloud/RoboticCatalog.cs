using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    /// Client of the Robotic catalog service: a catalog's version, its resource list, the
    /// content of each resource, and adding a resource.
    /// </summary>
    public static class RoboticCatalog
    {
        /// <summary>
        /// The role the catalog service requires; reading needs Read, adding needs Write.
        /// </summary>
        public const string RequiredRole = "autocheck";

        public static string ServiceUrl { get; set; } = "https://robotics-api.example/robotic.catalog";

        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

        public static async Task<int> GetVersionAsync(UserProfile user, string catalog, CancellationToken cancel)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            var response = await _client.GetWithUserCredentialsAsync($"{ServiceUrl}/{catalog}/version", user, cancel);
            await response.AssertSuccessfulResponseAsync();
            return JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync(cancel));
        }

        public static async Task<CatalogResource[]> GetResources(UserProfile user, string catalog, CancellationToken cancel)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            var response = await _client.GetWithUserCredentialsAsync($"{ServiceUrl}/{catalog}/resources", user, cancel);
            await response.AssertSuccessfulResponseAsync();
            return JsonConvert.DeserializeObject<CatalogResource[]>(await response.Content.ReadAsStringAsync(cancel)) ?? new CatalogResource[0];
        }

        /// <summary>
        /// Sends the resource's description and its content; the catalog's version goes up when
        /// the service has stored it.
        /// </summary>
        public static async Task AddResource(UserProfile user, string catalog, CatalogResource resource, Stream source, CancellationToken cancel)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);
            var content = new MultipartFormDataContent
            {
                { new StringContent(JsonConvert.SerializeObject(resource), Encoding.UTF8, "application/json"), "resource" },
                { new StreamContent(source), "content", $"{resource.Id}.{resource.Extension}" }
            };
            var response = await _client.PostWithCredentialsAsync($"{ServiceUrl}/{catalog}/resources", content, user, cancel);
            await response.AssertSuccessfulResponseAsync();
        }

        /// <summary>
        /// Downloads the content of a resource to destFile; false when it failed (logged).
        /// </summary>
        public static Task<bool> DownloadResourceAsync(UserProfile user, string catalog, CatalogResource resource, string destFile, CancellationToken cancel)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            return DownloadFileService.GetBlobAsync(user, $"{ServiceUrl}/{catalog}/resources/{resource.Id}/content", destFile, null, cancel);
        }
    }
}
