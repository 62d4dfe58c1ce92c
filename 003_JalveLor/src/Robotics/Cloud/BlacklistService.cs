/*
 * Talks to a REST service that keeps one report per serial number. It can fetch a report, add or
 * replace one, delete one, attach a PDF to one and download its attachments, all against a single
 * base URL held in static state. Each report call first checks the user's access for the autocheck
 * role, then sends the request through the shared HttpClient with the user's credentials. Reports
 * travel as JSON and are deserialized into ReportModel. GetReport, AddReport and AddAttachment
 * return null on a non-success status, and they log and rethrow any exception thrown during the
 * request. SetUrl changes the base URL for all later calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    public static class BlacklistService
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One client instance is taken when the type initializes and is used for every request
        /// below.
        /// </summary>
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

        private const string RequiredRole = "autocheck";

        /// <summary>
        /// Request paths are appended to this base by plain string concatenation, so it must end
        /// with a slash; SetUrl keeps that rule.
        /// </summary>
        private static string _url = "https://blacklist-api.example/blacklistv2/";

        [PublicAPI]
        public static void SetUrl(string url = "")
        {
            // Blank or non-absolute input is ignored and the current base URL stays, so calling
            // SetUrl() with its default argument changes nothing.
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
            {
                _url = uriResult.ToString();
                // Without the trailing slash, segments would merge: a base ending in blacklistv3
                // plus serial 123 would give blacklistv3123 instead of blacklistv3/123.
                _url = _url.EndsWith("/") ? _url : _url + "/";
            }
        }

        [PublicAPI]
        public static async Task<ReportModel> GetReport(UserProfile user, string serialNumber, CancellationToken cancellationToken)
        {
            // The access check runs before any network traffic.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(_url + serialNumber, user, cancellationToken);

                // Any non-success status returns null instead of throwing; AddReport relies on
                // this null to decide whether an existing report must be deleted first.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var result = await response.Content.ReadAsStringAsync();

                // A successful status with a blank body is treated as an error; the exception is
                // caught below, logged and rethrown.
                if (string.IsNullOrWhiteSpace(result))
                {
                    throw new JalveLorHttpException("Content was empty");
                }

                return JsonConvert.DeserializeObject<ReportModel>(result);
            }
            catch (Exception ex)
            {
                // A bare throw; keeps the original stack trace for the caller after logging.
                _log?.Error(ex);
                throw;
            }
        }

        [PublicAPI]
        public static async Task<bool> DownloadAttachment(UserProfile user, string attachment, string destFile, Action<string,int,bool> onProgress, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            // The attachment name goes under the attachment/ path of the base URL; progress, the
            // destination file and the bool result are handled by DownloadFileService, which also
            // receives the role name.
            return await DownloadFileService.Download(user, _url + "attachment/" + attachment, RequiredRole, destFile, onProgress, cancellationToken);
        }

        [PublicAPI]
        public static async Task<ReportModel> AddReport(UserProfile user, ReportModel report, CancellationToken cancellationToken, bool overwriteFlag = false)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            try
            {
                // Without overwrite, the report is posted as is, with null properties left out of
                // the JSON body.
                if (!overwriteFlag)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(report, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }),
                        Encoding.UTF8,
                        "application/json");

                    var response = await _client.PostWithCredentialsAsync(_url, content, user, cancellationToken);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ReportModel>(await response.Content.ReadAsStringAsync());
                    }
                }
                else
                {
                    // Overwrite first looks the report up by serial number and deletes it when
                    // found; the post below runs whatever status the delete returned.
                    if (await GetReport(user, report.SerialNumber, cancellationToken) is not null)
                    {
                        await DeleteReport(user, report.SerialNumber, cancellationToken);
                    }
                    
                    // Unlike the plain add, this serialization keeps null properties, so they are
                    // sent as JSON nulls.
                    var content = new StringContent(JsonConvert.SerializeObject(report),
                        Encoding.UTF8,
                        "application/json");

                    var response = await _client.PostWithCredentialsAsync(_url, content, user, cancellationToken);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ReportModel>(await response.Content.ReadAsStringAsync());
                    }
                }               
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }

            // Reached only when the post in either branch returned a non-success status.
            return null;
        }

        [PublicAPI]
        public static async Task<ReportModel> AddAttachment(UserProfile user, string serialNumber, byte[] file, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            try
            {
                // The bytes become one multipart form part named file, with file name file and
                // content type application/pdf, posted to the report's serial-number path.
                var content = new ByteArrayContent(file);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/pdf");
                var data = new MultipartFormDataContent
                           {
                               {content, "file", "file"}
                           };

                var response = await _client.PostWithCredentialsAsync(_url + serialNumber, data, user, cancellationToken);
                // A non-success status returns null; otherwise the body is parsed as a
                // ReportModel.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<ReportModel>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
        }

        [PublicAPI]
        public static async Task<HttpStatusCode> DeleteReport(UserProfile user, string serialNumber, CancellationToken cancellationToken)
        {
            // Requires write rather than read access. The status code is returned as is, and no
            // exception handling or logging wraps this call.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);
            return (await _client.DeleteWithUserCredentialsAsync(_url + serialNumber, user, cancellationToken)).StatusCode;
        }
    }
}
