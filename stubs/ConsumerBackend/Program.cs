// Stand-in for the consumer backend (a server that can't be had here). It serves, from its data
// folder, the product catalog, firmware bundles zipped from their sources, product images and
// media packets, and it stores each posted test result in its results folder.
// Start: dotnet run --project stubs/ConsumerBackend -- --urls http://127.0.0.1:5100
using System.IO.Compression;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var data = Path.GetFullPath(app.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
var results = Path.GetFullPath(app.Configuration["ResultsFolder"] ?? Path.Combine(data, "..", "results"));

// The app sends its client secret on the catalog and bundle requests.
bool HasClientSecret(HttpRequest request) => request.Headers.ContainsKey("x-client-secret");

app.MapGet("/catalog", (HttpRequest request) =>
    HasClientSecret(request) ? Results.File(Path.Combine(data, "catalog.json"), "application/json") : Results.Unauthorized());

// One bundle folder per model, named "<deviceType>.<deviceVariant>", zipped on each request.
app.MapGet("/bundles", (HttpRequest request, int deviceType, int deviceVariant) =>
{
    if (!HasClientSecret(request)) return Results.Unauthorized();
    var folder = Path.Combine(data, "bundles", $"{deviceType}.{deviceVariant}");
    if (!Directory.Exists(folder)) return Results.NotFound();
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.File(zip.ToArray(), "application/zip", $"{deviceType}.{deviceVariant}.zip");
});

string MediaUri(HttpRequest request, int mediaIndex, string file) =>
    $"{request.Scheme}://{request.Host}/media/{mediaIndex}/{Uri.EscapeDataString(file)}";

app.MapGet("/productimage/{mediaIndex:int}", (HttpRequest request, int mediaIndex) =>
{
    var image = Directory.EnumerateFiles(Path.Combine(data, "media", mediaIndex.ToString()), "product.*").FirstOrDefault();
    return image is null ? Results.NotFound() : Results.Json(MediaUri(request, mediaIndex, Path.GetFileName(image)));
});

// A media packet maps each file name without its extension (e.g. "Connection_1") to its address.
app.MapGet("/mediapacket/{mediaIndex:int}", (HttpRequest request, int mediaIndex) =>
{
    var folder = Path.Combine(data, "media", mediaIndex.ToString());
    if (!Directory.Exists(folder)) return Results.NotFound();
    return Results.Json(Directory.EnumerateFiles(folder).Select(Path.GetFileName)
        .ToDictionary(f => Path.GetFileNameWithoutExtension(f)!, f => MediaUri(request, mediaIndex, f!)));
});

app.MapGet("/media/{mediaIndex:int}/{file}", (int mediaIndex, string file) =>
{
    var path = Path.Combine(data, "media", mediaIndex.ToString(), Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, path.EndsWith(".svg") ? "image/svg+xml" : "application/octet-stream") : Results.NotFound();
});

app.MapPost("/tests", async (HttpRequest request) =>
{
    Directory.CreateDirectory(results);
    var path = Path.Combine(results, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.json");
    await using (var file = File.Create(path))
        await request.Body.CopyToAsync(file);
    return Results.Created($"/tests/{Path.GetFileName(path)}", null);
});

app.Run();
