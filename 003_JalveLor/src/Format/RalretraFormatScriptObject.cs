using Newtonsoft.Json;
using NLog;
using JalveLor.Format;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.Format;

/// <summary>
/// An exposure to the JalveLor library APIs,
/// representing the Script Object Model.
/// </summary>
public class RalretraFormatScriptObject
{
    /// <summary>
    /// Bundles the public overloads' options so the async core takes one argument; defaults match
    /// the overloads' defaults.
    /// </summary>
    private class ConvertSettings
    {
        public string? RalretraVersion { get; init; }
        public AttributeJsonFormat AttributeJsonFormat { get; init; } = AttributeJsonFormat.V2;
        public Formatting JsonFormatting { get; init; } = Formatting.Indented;
        public bool UnpackNestedCbor { get; init; } = true;
    }

    /// <summary>
    /// The default Logger.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    
    private readonly IParser _parser;
    private readonly SelteDor _selteDor;

    public RalretraFormatScriptObject(IParser parser)
    {
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
        // One SelteDor instance is shared by every conversion made through this object.
        _selteDor = new SelteDor(null);
    }
    
    /// <summary>
    /// Converts CBOR-data, represented by the supplied stream
    /// into a JSON.
    /// </summary>
    /// <param name="inputStream">Stream containing the CBOR-data.</param>
    /// <param name="ralretraVersion"><see cref="RalretraParser.RalretraVersion"/></param>
    /// <param name="attributeJsonFormat">Format to use for the individual attributes.</param>
    /// <param name="jsonFormatting">The JsonFormatting to use.</param>
    /// <param name="unpackNestedCbor">Unpack nested CBOR-data.</param>
    public string ConvertCborToJson(Stream inputStream,
        string? ralretraVersion = null,
        AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.V2,
        Formatting jsonFormatting = Formatting.Indented,
        bool unpackNestedCbor = true)
    {
        // Blocks on the async core so script callers get a plain string; the stream is not
        // disposed here and stays owned by the caller.
        return ConvertCborToJsonAsync(inputStream,
            new ConvertSettings
            {
                RalretraVersion = ralretraVersion,
                AttributeJsonFormat = attributeJsonFormat,
                JsonFormatting = jsonFormatting,
                UnpackNestedCbor = unpackNestedCbor,
            }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Converts CBOR-data, read from the supplied file,
    /// into a JSON.
    /// </summary>
    public string ConvertCborToJson(string inputFilePath,
        string? ralretraVersion = null,
        AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.V2,
        Formatting jsonFormatting = Formatting.Indented,
        bool unpackNestedCbor = true)
    {
        // FileShare.Read lets other readers open the file during conversion but blocks writers.
        using var stream = File.Open(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        
        return ConvertCborToJsonAsync(stream,
            new ConvertSettings
            {
                RalretraVersion = ralretraVersion,
                AttributeJsonFormat = attributeJsonFormat,
                JsonFormatting = jsonFormatting,
                UnpackNestedCbor = unpackNestedCbor,
            }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Converts CBOR-data represented by the supplied enumerable byte-data
    /// to a Json-string.
    /// </summary>
    /// <param name="byteArray">The backing-data.</param>
    /// <param name="ralretraVersion"><see cref="RalretraParser.RalretraVersion"/></param>
    /// <param name="attributeJsonFormat">Format to use for the individual attributes.</param>
    /// <param name="jsonFormatting">The JsonFormatting to use.</param>
    /// <param name="unpackNestedCbor">Unpack nested CBOR-data.</param>
    public string ConvertCborToJson(IEnumerable<byte> byteArray,
        string? ralretraVersion = null,
        AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.V2,
        Formatting jsonFormatting = Formatting.Indented,
        bool unpackNestedCbor = true)
    {
        // The sequence is copied into an array first, so a lazy enumerable is enumerated exactly
        // once.
        using var stream = new MemoryStream(byteArray.ToArray());
        return ConvertCborToJsonAsync(stream,
            new ConvertSettings
            {
                RalretraVersion = ralretraVersion,
                AttributeJsonFormat = attributeJsonFormat,
                JsonFormatting = jsonFormatting,
                UnpackNestedCbor = unpackNestedCbor
            }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Loads CBOR-data from the supplied file-path
    /// and tries to extract basic attributes from it.
    /// </summary>
    /// <param name="filePath">The file to parse.</param>
    /// <returns>A <see cref="RalretraReferenceData"/> object with the
    /// parse-result.</returns>
    public RalretraReferenceData ParseCbor(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return ParseCbor(stream);
    }

    /// <summary>
    /// Parses CBOR-data from the supplied byte-array, and
    /// tries to extract basic attributes from it.
    /// </summary>
    /// <param name="data">The data to parse.</param>
    /// <returns>A <see cref="RalretraReferenceData"/> object with the
    /// parse-result.</returns>
    public RalretraReferenceData ParseCbor(byte[] data)
    {
        using var stream = new MemoryStream(data);
        return ParseCbor(stream);
    }

    /// <summary>
    /// Parses the supplied stream as CBOR-data, and
    /// tries to extract basic attributes from it.
    /// </summary>
    /// <param name="stream">The stream to parse.</param>
    /// <returns>A <see cref="RalretraReferenceData"/> object with the
    /// parse-result.</returns>
    public RalretraReferenceData ParseCbor(Stream stream)
    {
        // Blocks on the async parse; the caller keeps ownership of the stream.
        return CborFileManager.ParseFileAsync(stream, _parser, false)
            .GetAwaiter().GetResult();
    }

    
    /// <summary>
    /// Converts CBOR-data to Json-string.
    /// </summary>
    /// <param name="inputStream">Stream containing the CBOR-data.</param>
    /// <param name="settings">The conversion settings.</param>
    /// <param name="cancellationToken">Token to cancel the conversion.</param>
    /// <exception cref="RalretraFormatterException">If the conversion fails.</exception>
    /// <returns>A Json-string.</returns>
    private async Task<string> ConvertCborToJsonAsync(Stream inputStream,
        ConvertSettings settings,
        CancellationToken cancellationToken = default)
    {
        RalretraAttribute[]? attributes = null;

        // The whole stream is buffered because the same bytes may be parsed twice, once from the
        // header and once with the supplied version.
        var cborData = inputStream.ReadAllBytes();

        var isCborSnapshot = true;
        try
        {
            // The header path is tried first; a version the caller supplies is used only when the
            // data cannot be read as a snapshot, so a supplied version never overrides the one in
            // the header.
            var cborSnapshotResult = await NativeAttributesHandler.GetCborSnapshotAsync(
                cborData, _parser.AsMinimalParser(), _selteDor,
                settings.UnpackNestedCbor, cancellationToken);

            if (cborSnapshotResult.Success)
            {
                _logger.Info($"Parsed CBOR-data using Ralretra-version from header: \"{cborSnapshotResult.SoftwareVersion}\"");
                attributes = cborSnapshotResult.Items.ToArray();
            }
            else
            {
                isCborSnapshot = false;
            }
        }
        catch (Exception)
        {
            // Ignore, not fatal.
            isCborSnapshot = false;
        }

        if (!isCborSnapshot)
        {
            // Without a header version, a null or empty RalretraVersion leaves no model to parse with.
            if (string.IsNullOrEmpty(settings.RalretraVersion))
            {
                throw new RalretraFormatterException("RalretraVersion was missing and could not be inferred from data");
            }

            var ralretraModel = await _parser.LoadModelAsync(settings.RalretraVersion, cancellationToken);

            if (ralretraModel == null)
            {
                throw new RalretraFormatterException($"ralretraModel with version=\"{settings.RalretraVersion}\" could not be found");
            }
            
            // Nested CBOR unpacking needs the minimal parser to resolve inner payloads; the plain
            // parse uses only the loaded model.
            NativeAttributeGetResult parseResult = settings.UnpackNestedCbor
                ? await NativeAttributesHandler.ParseNestedCborAsync(
                    cborData,
                    ralretraModel,
                    _selteDor,
                    _parser.AsMinimalParser(),
                    cancellationToken)
                : NativeAttributesHandler.Parse(cborData, ralretraModel, _selteDor);

            // A failed parse with an explicit version is fatal, unlike the header attempt, since
            // no further fallback exists.
            if (!parseResult.Success)
            {
                throw new RalretraFormatterException($"Could not parse CBOR-data with model \"{settings.RalretraVersion}\", error=" + parseResult.Error);
            }

            attributes = parseResult.Items.ToArray();
        }
        
        // attributes is non-null here: the snapshot path assigns it on success, and every path
        // that leaves it unset sets isCborSnapshot to false and then either assigns it or throws.
        return RalretraFormatter.Serialize(attributes!,
            settings.JsonFormatting, settings.AttributeJsonFormat);
    }
}
