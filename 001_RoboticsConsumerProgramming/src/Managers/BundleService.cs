/*
 * Downloads the latest firmware bundle for a mower from the backend's bundles endpoint into a zip
 * file in the settings' firmware directory. The query string is built from the MowerInfo fields.
 * The HTTP transfer and the client-secret header come from ConsumerBackendApiBase.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Managers;

public class BundleService : ConsumerBackendApiBase
{
    private readonly string _firmwareDirectoryPath;
    private readonly string _url;
    
    public BundleService(HttpClient client, ISettings settings, string baseUrl = LiveUrl) : base(client)
    {
        _url = baseUrl;
        _firmwareDirectoryPath = settings.GetFirmwareDirectoryPath();
    }

    public async Task<string?> DownloadLatestBundleAsync(MowerInfo mowerInfo, CancellationToken cancellationToken)
    {
        var url = $"{_url}/bundles?" + GetFormattedUrlFromArguments(mowerInfo);
        // The name joins serial number, device type and variant. For example, serial 123, type 5
        // and variant 2 give 123-5-2.zip, and FileMode.Create overwrites an earlier file of that
        // name.
        var filePath = Path.Combine(_firmwareDirectoryPath, $"{mowerInfo.SerialNumber}-{mowerInfo.DeviceType}-{mowerInfo.DeviceVariant}.zip");
        await using var fileStream = new FileStream(filePath, FileMode.Create);
        var bundleDownloaded = await DownloadFileAsync(url, fileStream, cancellationToken);
        // The file is created before the request, so a null result can still leave an empty or
        // partial file at filePath.
        return File.Exists(filePath) && bundleDownloaded
            ? filePath
            : null;
    }

    private string GetFormattedUrlFromArguments(MowerInfo mowerInfo)
    {
        var urlArguments = new List<string>
        {
            $"serialNumber={mowerInfo.SerialNumber}",
            $"deviceType={mowerInfo.DeviceType}",
            $"deviceVariant={mowerInfo.DeviceVariant}",
            $"isClassic={mowerInfo.IsClassic}"
        };
        // Each board type adds its own pair, so the key repeats. For example, boards A and B give
        // boardTypes=A&boardTypes=B.
        foreach (var boardType in mowerInfo.BoardTypes)
        {
            urlArguments.Add("boardTypes=" + boardType);
        }
        
        return string.Join("&", urlArguments);
    }
}
