using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalveLor.AlleZo;
using JalveLor.Bundle;
using JalveLor.RalretraParser;
using JalveLor.Robotics.Cloud;
using NLog;

namespace JalveLor.RalretraSync;

/// <summary>
/// The cloud store of RALRETRA definition files: models are found by file name or by the hash of
/// their content, and the hashes can be listed by publishing date or looked up by file name.
/// A model comes as <c>{"body": {...definition...}, "metadata": {"filenames": [...], "checksum": {...}}}</c>.
/// </summary>
public static class RalretraBucket
{
    private static readonly Logger _log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Address of the bucket service; set it to point at another instance.
    /// </summary>
    public static string Url { get; set; } = "https://ralretra-bucket.example/api";

    public static HttpClient Client { get; set; } = HttpClientSingleton.GetInstance();

    public static Task<UninitializedRalretraModel> ResolveModelAsync(string version, CancellationToken cancel)
    {
        return ResolveModelAsync(RalretraDefinitionParameter.FileName, version, cancel);
    }

    public static Task<UninitializedRalretraModel> ResolveModelByHashNameAsync(string hash, CancellationToken cancel)
    {
        return ResolveModelAsync(RalretraDefinitionParameter.Hash, hash, cancel);
    }

    /// <summary>
    /// The model response as a seekable stream, or null when the bucket has no such model.
    /// </summary>
    public static Task<Stream> ResolveModelStreamAsync(RalretraDefinitionParameter parameter, string value, CancellationToken cancel)
    {
        return GetModelStreamAsync(ModelUrl(parameter, value), cancel);
    }

    /// <summary>
    /// As <see cref="ResolveModelStreamAsync"/>, with only the named sections of the definition.
    /// </summary>
    public static Task<Stream> ResolvePartialModelStreamAsync(RalretraDefinitionParameter parameter, string value,
        IReadOnlyCollection<string> sections, CancellationToken cancel)
    {
        var url = ModelUrl(parameter, value) + string.Concat(sections.Select(s => "&sections=" + Uri.EscapeDataString(s)));
        return GetModelStreamAsync(url, cancel);
    }

    /// <summary>
    /// Hashes of the models published from startTime on.
    /// </summary>
    public static Task<List<string>> GetHashListAsync(DateTime startTime, CancellationToken cancel)
    {
        return Client.GetFromJsonAsync<List<string>>($"{Url}/hashes?from={Timestamp(startTime)}", cancel);
    }

    /// <summary>
    /// Hashes of the models published from startTime until endTime.
    /// </summary>
    public static Task<List<string>> GetHashListBetweenDatesAsync(DateTime startTime, DateTime endTime, CancellationToken cancel)
    {
        return Client.GetFromJsonAsync<List<string>>($"{Url}/hashes?from={Timestamp(startTime)}&to={Timestamp(endTime)}", cancel);
    }

    /// <summary>
    /// The hash of each of the given file names, with every file name that shares that hash.
    /// </summary>
    public static async Task<List<RalretraBucketHashFiles>> GetHashListFromFileNameListAsync(RalretraBucketLookupHashesBody body, CancellationToken cancel)
    {
        var response = await Client.PostAsJsonAsync($"{Url}/hashes/lookup", new { filenames = body.FileNames }, cancel);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<RalretraBucketHashFiles>>(cancel) ?? new List<RalretraBucketHashFiles>();
    }

    private static async Task<UninitializedRalretraModel> ResolveModelAsync(RalretraDefinitionParameter parameter, string value, CancellationToken cancel)
    {
        await using var stream = await ResolveModelStreamAsync(parameter, value, cancel);
        return stream == null ? null : await JsonSerializer.DeserializeAsync<UninitializedRalretraModel>(stream, cancellationToken: cancel);
    }

    private static string ModelUrl(RalretraDefinitionParameter parameter, string value)
    {
        return $"{Url}/model?{parameter.ToString().ToLowerInvariant()}={Uri.EscapeDataString(value)}";
    }

    private static string Timestamp(DateTime time)
    {
        return Uri.EscapeDataString(time.ToUniversalTime().ToString("o"));
    }

    private static async Task<Stream> GetModelStreamAsync(string url, CancellationToken cancel)
    {
        var response = await Client.GetAsync(url, cancel);
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            _log.Warn($"No model in the bucket at {url}");
            return null;
        }

        response.EnsureSuccessStatusCode();
        // Buffered, because callers read the response twice (parse, then save to disk).
        var buffer = new MemoryStream();
        await response.Content.CopyToAsync(buffer, cancel);
        buffer.Position = 0;
        return buffer;
    }
}

/// <summary>
/// One hash of a lookup by file names, with the files that have it.
/// </summary>
public class RalretraBucketHashFiles
{
    [JsonPropertyName("hash")]
    public string Hash { get; set; }

    [JsonPropertyName("files")]
    public string[] Files { get; set; }
}
