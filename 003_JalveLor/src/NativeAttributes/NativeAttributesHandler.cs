/*
 * Moves native attributes between the device and the program. Public methods validate a command
 * built from the current model, then run the exchange under a one-slot semaphore: ExecuteGetAsync,
 * ExecuteChecksumAsync and ExecuteSetAsync each send through SendAsync to the IAlleZo link.
 * GetAsync stores each transfer with its locally computed CRC32 under the exact filter string. A
 * later single-filter read can then reuse the stored bytes when a device checksum matches. A
 * successful set or a model override empties that store. The static methods convert between CBOR
 * and RalretraAttribute lists and pack or unpack nested attributes held as CBOR snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dahomey.Cbor;
using NLog;
using JalveLor.AlleZo;
using JalveLor.Format;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Filters;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.NativeAttributes;

/// <summary>
/// Reads and writes a device's native attributes: the NativeAttributes commands move CBOR in chunks
/// (GetExt/GetNext out, Set/SetNext in, each transfer checked with CRC32), and the CBOR holds the
/// attributes as SelteDor-encoded bytes keyed by family and attribute id.
/// </summary>
public class NativeAttributesHandler
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Per-response timeout in milliseconds, handed to each SendAsync call.
    /// </summary>
    public const int DefaultTimeoutMs = 3000;
    /// <summary>
    /// Default maxCmdLen handed to the set command factories.
    /// </summary>
    public const int DefaultMaxCmdLength = 230;

    private readonly IAlleZo _alleZo;
    private readonly IParser _parser;
    private readonly SelteDor _selteDor;
    /// <summary>
    /// Count of 1, so at most one locked exchange runs at a time. A multi-chunk GetNext or SetNext
    /// sequence therefore cannot interleave with another locked exchange.
    /// </summary>
    private readonly SemaphoreSlim _communicationLock = new(1, 1);
    /// <summary>
    /// Keyed by the filter string exactly as passed, so "a,b" and "a, b" are separate entries. The
    /// Crc32 is computed here over the received bytes, not taken from the device.
    /// </summary>
    private readonly Dictionary<string, (uint Crc32, byte[] Data)> _cache = new();
    private RalretraModel? _overriddenModel;
    /// <summary>
    /// Only changed through Interlocked in NextTransactionId.
    /// </summary>
    private int _transactionId;

    public NativeAttributesHandler(IAlleZo alleZo, IParser parser)
    {
        _alleZo = alleZo;
        _parser = parser;
        _selteDor = new SelteDor(parser);
    }

    /// <summary>
    /// Read fresh on every access, so GetAsync and GetAsBinaryAsync copy it once to build and parse
    /// one request with the same model.
    /// </summary>
    private RalretraModel Model => _overriddenModel ?? _parser.LoadedModel;

    /// <summary>
    /// Makes the handler use this model in place of the parser's loaded one.
    /// </summary>
    public void OverrideRalretraModel(RalretraModel model)
    {
        _overriddenModel = model;
        // The stored bytes were fetched for commands built from the previous model, so they are
        // dropped.
        _cache.Clear();
    }

    /// <summary>
    /// Gets the attributes selected by a comma-separated filter ("*", a family, a tag, "family/attribute",
    /// "family/list[/index]"). Unless ignoreCache is set, a filter read before is first checked by
    /// checksum and its cached data reused when the checksum is unchanged.
    /// </summary>
    public async Task<NativeAttributeGetResult> GetAsync(string filter, CancellationToken cancellationToken = default, int timeout = DefaultTimeoutMs,
        bool silent = false, bool ignoreCache = false, bool includeRaw = false, IProgress<int>? progress = null, bool useCommunicationLock = true)
    {
        var model = Model;
        // Empty parts are removed, so "A, ,B" gives ["A","B"] and ",," gives an empty array, which
        // goes to the specified-filters command.
        var filters = filter.SplitTrim(',').Where(f => f.Length > 0).ToArray();
        INativeAttributesCommand command;
        if (filters.Length == 1)
        {
            // "*" selects everything and gets no tag; any other single filter may resolve to a
            // tag, or null when the model has none for it.
            var tag = filters[0] == "*" ? null : RalretraItemFinder.GetTag(model, "NativeAttributes", "Get", filters[0]);
            command = new NativeAttributesGetCommand(model, filters[0], NextTransactionId(), tag) { IncludeRaw = includeRaw };
        }
        else
        {
            command = new NativeAttributesGetSpecifiedCommand(model, filters, NextTransactionId()) { IncludeRaw = includeRaw };
        }

        // Checked before taking the lock, so a bad filter fails without touching the device.
        if (!command.IsValidCmd)
        {
            return new NativeAttributeGetResult { Success = false, Error = $"Invalid NativeAttributes filter: \"{filter}\"" };
        }

        return await WithLockAsync(useCommunicationLock, async () =>
        {
            // Reuse is tried only for one filter that is not "*". Comparing a checksum costs one
            // round trip instead of a full chunked transfer. Any checksum failure or mismatch
            // falls through to a normal read.
            if (!ignoreCache && _cache.TryGetValue(filter, out var cached) && filters.Length == 1 && filters[0] != "*")
            {
                var checksum = await ExecuteChecksumAsync(new NativeAttributesChecksumCommand(model, filters[0], NextTransactionId()), cancellationToken, timeout, silent);
                if (checksum.Success && checksum.Checksum == cached.Crc32)
                {
                    _logger.Debug($"NativeAttributes \"{filter}\" unchanged, using cached data");
                    // Each hit parses the stored bytes again, so the caller gets a fresh result
                    // object.
                    return Parse(cached.Data, model, _selteDor);
                }
            }

            var transfer = await ExecuteGetAsync(command, cancellationToken, timeout, silent, progress);
            if (!transfer.Success)
            {
                return new NativeAttributeGetResult { Success = false, Error = transfer.Error };
            }

            // Stored only after the transfer has passed its own CRC check in ExecuteGetAsync.
            _cache[filter] = (Crc32.CalculateCrc32(transfer.Data, 0), transfer.Data);
            return Parse(transfer.Data, model, _selteDor);
        });
    }

    /// <summary>
    /// Parses CBOR native attributes with the handler's model.
    /// </summary>
    public NativeAttributeGetResult Get(byte[] data) => Parse(data, Model, _selteDor);

    /// <summary>
    /// Gets the attributes of the filter as bytes: the device's CBOR as it came when isCborBytes is
    /// set, otherwise a CBOR snapshot (model version, CRC32 and length around the attributes).
    /// </summary>
    public async Task<NativeAttributeBinaryResult> GetAsBinaryAsync(string filter, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs,
        bool silent = false, bool isCborBytes = true)
    {
        var model = Model;
        // Always requests raw data; this path neither reads nor fills the cache.
        var command = new NativeAttributesGetCommand(model, filter, NextTransactionId(), null) { IncludeRaw = true };
        if (!command.IsValidCmd)
        {
            return new NativeAttributeBinaryResult { Success = false, Error = $"Invalid NativeAttributes filter: \"{filter}\"" };
        }

        var transfer = await WithLockAsync(true, () => ExecuteGetAsync(command, cancellationToken, timeoutMs, silent, null));
        // With isCborBytes set, a successful transfer is returned as the device's CBOR, unchanged.
        if (!transfer.Success || isCborBytes)
        {
            return transfer;
        }

        // This decoding is not wrapped in a try, so undecodable data raises here instead of
        // producing a failed result.
        var nativeAttributes = Cbor.Deserialize<NativeAttributesAllModel>(transfer.Data).GetNativeAttributes();
        return new NativeAttributeBinaryResult { Success = true, Data = CborSnapshot.CreateFromNativeAttributes(model.Version, nativeAttributes).Serialize() };
    }

    public Task<NativeAttributeBinaryResult> GetRawAsync(string filter, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs, bool silent = false)
    {
        var command = new NativeAttributesGetRawCommand(Model, filter, NextTransactionId());
        if (!command.IsValidCmd)
        {
            // Validation happens before the lock, as in the other public readers.
            return Task.FromResult(new NativeAttributeBinaryResult { Success = false, Error = $"Invalid NativeAttributes filter: \"{filter}\"" });
        }

        return InternalExecuteGetRawAsync(command, cancellationToken, timeoutMs, silent);
    }

    /// <summary>
    /// Entry for callers that already hold a built raw command. It takes the lock, so it must not
    /// be called from inside another locked action.
    /// </summary>
    internal Task<NativeAttributeBinaryResult> InternalExecuteGetRawAsync(NativeAttributesGetRawCommand command, CancellationToken cancellationToken, int timeoutMs, bool silent)
    {
        return WithLockAsync(true, () => ExecuteGetAsync(command, cancellationToken, timeoutMs, silent, null));
    }

    /// <summary>
    /// Checksum of the raw data of one attribute (GetRawChecksumExt).
    /// </summary>
    public Task<ChecksumResult> GetRawChecksumAsync(string filter, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs, bool silent = false)
    {
        // Only the RawMode differs between this and GetChecksumAsync; both go through the private
        // overload.
        return GetChecksumAsync(filter, RawMode.IncludeRawLegacy, cancellationToken, timeoutMs, silent);
    }

    /// <summary>
    /// Checksum of the attributes of the filter (GetChecksumExt).
    /// </summary>
    public Task<ChecksumResult> GetChecksumAsync(string filter, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs, bool silent = false)
    {
        return GetChecksumAsync(filter, RawMode.IncludeRaw, cancellationToken, timeoutMs, silent);
    }

    private Task<ChecksumResult> GetChecksumAsync(string filter, RawMode rawMode, CancellationToken cancellationToken, int timeoutMs, bool silent)
    {
        var command = new NativeAttributesChecksumCommand(Model, filter, NextTransactionId(), rawMode);
        if (!command.IsValidCmd)
        {
            return Task.FromResult(new ChecksumResult { Success = false, Error = $"Invalid NativeAttributes checksum filter: \"{filter}\"" });
        }

        return WithLockAsync(true, () => ExecuteChecksumAsync(command, cancellationToken, timeoutMs, silent));
    }

    /// <summary>
    /// Writes raw bytes to one attribute in chunks of at most maxCmdLen bytes; the last chunk waits
    /// endOfDataTimeoutMs (timeoutMs when not given), as the device applies the data then.
    /// </summary>
    public Task<NativeAttributeSetResult> SetRawAsync(string filter, byte[] data, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs,
        bool silent = false, int maxCmdLen = DefaultMaxCmdLength, int? endOfDataTimeoutMs = null)
    {
        // A GetRaw command is built here only to resolve the filter into FamilyId, AttributeId and
        // a transaction id for the set commands.
        var command = new NativeAttributesGetRawCommand(Model, filter, NextTransactionId());
        if (!command.IsValidCmd)
        {
            return Task.FromResult(new NativeAttributeSetResult { Success = false, Error = $"Invalid NativeAttributes filter: \"{filter}\"" });
        }

        return InternalExecuteSetRawAsync(command, data, cancellationToken, timeoutMs, silent, maxCmdLen, endOfDataTimeoutMs);
    }

    internal Task<NativeAttributeSetResult> InternalExecuteSetRawAsync(NativeAttributesGetRawCommand command, byte[] data, CancellationToken cancellationToken, int timeoutMs,
        bool silent, int maxCmdLen = DefaultMaxCmdLength, int? endOfDataTimeoutMs = null)
    {
        var commands = NativeAttributesSetCommandFactory.CreateSetRawCommands(command.FamilyId, command.AttributeId, data, maxCmdLen, command.TransactionId, true);
        // ExecuteSetAsync runs inside the lock, and on success it also clears the read cache.
        return WithLockAsync(true, () => ExecuteSetAsync(commands, cancellationToken, timeoutMs, silent, endOfDataTimeoutMs));
    }

    /// <summary>
    /// Writes the attributes, packed to CBOR with the handler's model.
    /// </summary>
    public Task<NativeAttributeSetResult> SetAttributesAsync(IEnumerable<RalretraAttribute> attributes, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs,
        bool silent = false, int maxCmdLen = DefaultMaxCmdLength, NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set, bool useCommunicationLock = true)
    {
        var cbor = ConvertToCbor(attributes, Model, _selteDor);
        return SetCborBytesAsync(cbor, cancellationToken, timeoutMs, silent, maxCmdLen, setMethod, useCommunicationLock);
    }

    /// <summary>
    /// Writes CBOR native attributes; a CBOR snapshot (as GetAsBinaryAsync gives) is written as the
    /// attributes it holds.
    /// </summary>
    public Task<NativeAttributeSetResult> SetCborBytesAsync(byte[] cbor, CancellationToken cancellationToken = default, int timeoutMs = DefaultTimeoutMs,
        bool silent = false, int maxCmdLen = DefaultMaxCmdLength, NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set, bool useCommunicationLock = true)
    {
        // A snapshot's header is dropped by writing back only its AttributesModel, so the device
        // receives plain native-attribute CBOR.
        if (CborSnapshot.TryParseCborSnapshot(cbor, out var snapshot))
        {
            cbor = CborDahomeyDecoder.Serialize(snapshot!.AttributesModel);
        }

        var commands = NativeAttributesSetCommandFactory.CreateSetCommands(cbor, maxCmdLen, NextTransactionId(), true, setMethod);
        // With useCommunicationLock false the chunks are sent without the semaphore, so the caller
        // must keep other exchanges from interleaving.
        return WithLockAsync(useCommunicationLock, () => ExecuteSetAsync(commands, cancellationToken, timeoutMs, silent, null));
    }

    /// <summary>
    /// Reduces a comma-separated attribute filter to the parts that name native attributes (those
    /// with family and attribute or list ids); empty when none does.
    /// </summary>
    public static string GetCompatibleFilter(string filter, RalretraModel model)
    {
        // The number of '/' parts decides the test, and empty parts are ignored, so "Motor//Speed"
        // counts as two. "Motor/Speed" passes when that attribute has a valid protocol, or, if
        // there is no such attribute, when a native list of that name exists. "Motor/Table/3"
        // checks only the list; the index is not validated. Four or more parts are dropped.
        var compatible = filter.SplitTrim(',').Where(subFilter =>
        {
            if (subFilter == "*")
                return true;
            var parts = subFilter.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length switch
            {
                1 => model.Attributes.Any(a => a.Family == parts[0] && a.Protocol.IsValid)
                     || RalretraItemFinder.GetTag(model, "NativeAttributes", "Get", parts[0]) != null,
                2 => model.LookupAttribute(parts[0], parts[1]) is { } attribute ? attribute.Protocol.IsValid : IsNativeList(model, parts[0], parts[1]),
                3 => IsNativeList(model, parts[0], parts[1]),
                _ => false
            };
        });
        // Joined with a bare comma; the result is an empty string when no part passes.
        return string.Join(",", compatible);
    }

    private static bool IsNativeList(RalretraModel model, string family, string name)
    {
        var list = model.LookupAttributeList(family, name);
        // A list is native only when its protocol has both a non-empty FamilyId and a non-empty
        // ListId.
        return list != null && !string.IsNullOrEmpty(list.Protocol?.FamilyId) && !string.IsNullOrEmpty(list.Protocol?.ListId);
    }

    /// <summary>
    /// Packs the attributes to CBOR native attributes, nested attributes first packed into their raw
    /// data.
    /// </summary>
    public static byte[] ConvertToCbor(IEnumerable<RalretraAttribute> attributes, RalretraModel model, SelteDor selteDor)
    {
        // Nested attributes are packed first, so each one reaches the converter as a single raw
        // attribute.
        var nativeAttributes = PackNestedAttributes(attributes, model, selteDor)
            .Select(a => NativeAttributeConverter.ConvertToNativeAttribute(a, selteDor));
        return CborDahomeyDecoder.Serialize(new NativeAttributesListModel(nativeAttributes));
    }

    /// <summary>
    /// Replaces each nested attribute with its raw attribute holding the children as CBOR: a CBOR
    /// snapshot of the model's version, or the bare attributes where getAttributeFormat says NoHeader.
    /// </summary>
    public static IEnumerable<RalretraAttribute> PackNestedAttributes(IEnumerable<RalretraAttribute> attributes, RalretraModel model, SelteDor selteDor,
        AttributeFormatDelegate? getAttributeFormat = null)
    {
        return attributes.Select(attribute =>
        {
            if (attribute is not NestedRalretraAttribute nested)
                return attribute;

            // The raw form comes from the nested attribute's base attribute. It is given the
            // nested attribute's index parameter so it addresses the same list slot.
            var raw = (RawRalretraAttribute)nested.BaseAttribute.CloneElement();
            raw.IndexParameter = nested.IndexParameter;
            // Without a delegate, or when it returns null, the children are written with the
            // snapshot header.
            var format = getAttributeFormat?.Invoke(nested.Family, nested.Name) ?? AttributeCborFormat.IncludeHeader;
            // The same delegate is passed on, so deeper levels of nesting choose their own format
            // too.
            var snapshot = CborSnapshot.CreateFromAttributes(nested.Children, model, getAttributeFormat);
            raw.RawData = format == AttributeCborFormat.IncludeHeader ? snapshot.Serialize() : CborDahomeyDecoder.Serialize(snapshot.AttributesModel);
            // ToList runs the packing at once, so getAttributeFormat is called exactly once per
            // nested attribute.
            return raw;
        }).ToList();
    }

    /// <summary>
    /// Decodes CBOR native attributes with the model; attributes the model lacks are logged and left
    /// out.
    /// </summary>
    public static NativeAttributeGetResult Parse(byte[] cbor, RalretraModel model, SelteDor selteDor)
    {
        NativeAttributesAllModel cborModel;
        try
        {
            cborModel = Cbor.Deserialize<NativeAttributesAllModel>(cbor);
        }
        catch (Exception e)
        {
            // Any decoder exception becomes a failed result carrying its message, never a throw.
            return new NativeAttributeGetResult { Success = false, Error = "Could not decode CBOR native attributes: " + e.Message };
        }

        return new NativeAttributeGetResult
        {
            Success = true,
            Model = cborModel,
            Items = ToRalretraAttributes(cborModel, model, selteDor),
        };
    }

    /// <summary>
    /// Like Parse, and raw attributes holding a CBOR snapshot are unpacked into nested attributes,
    /// decoded with the model of the snapshot's version.
    /// </summary>
    public static async Task<NativeAttributeGetResult> ParseNestedCborAsync(byte[] cbor, RalretraModel model, SelteDor selteDor, IMinimalParser minimalParser,
        CancellationToken cancellationToken = default)
    {
        var result = Parse(cbor, model, selteDor);
        if (result.Success)
        {
            // Runs only after a successful parse; a failed result is returned as Parse gave it.
            result.Items = await UnpackNestedAsync(result.Items, selteDor, minimalParser, cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// Reads a CBOR snapshot: its CRC32 checked, its attributes decoded with the model of its version.
    /// </summary>
    public static async Task<NativeAttributeGetSiteResult> GetCborSnapshotAsync(byte[] data, IMinimalParser minimalParser, SelteDor selteDor, bool unpackNested = true,
        CancellationToken cancellationToken = default)
    {
        var snapshot = CborSnapshot.Parse(data, false);
        var result = new NativeAttributeGetSiteResult
        {
            SoftwareVersion = snapshot.SoftwareVersion,
            Crc32 = snapshot.Crc32,
            Length = snapshot.Length,
            Crc32Valid = CborSnapshot.GetCrc32ForCborSnapshot(data, snapshot.Length) == snapshot.Crc32,
        };

        // The snapshot is decoded with the model of the version it records, not the handler's
        // current model.
        var model = await minimalParser.LoadModelAsync(snapshot.SoftwareVersion, cancellationToken);
        if (model == null)
        {
            // Success stays false, but the header fields filled above are still returned.
            result.Error = $"Could not find RalretraModel \"{snapshot.SoftwareVersion}\"";
            return result;
        }

        result.Items = ToRalretraAttributes(snapshot.AttributesModel, model, selteDor);
        if (unpackNested)
        {
            // This and UnpackNestedAsync call each other, so snapshots inside snapshots are
            // unpacked to any depth, each with its own version's model.
            result.Items = await UnpackNestedAsync(result.Items, selteDor, minimalParser, cancellationToken);
        }

        result.Success = true;
        return result;
    }

    private static List<RalretraAttribute> ToRalretraAttributes(NativeAttributesBaseModel cborModel, RalretraModel model, SelteDor selteDor)
    {
        // Entries the converter returns null for are removed, so the list can be shorter than the
        // CBOR's attribute count.
        return cborModel.GetNativeAttributes()
            .Select(n => NativeAttributeConverter.ConvertToRalretraAttribute(n, selteDor, model))
            .Where(a => a != null)
            .ToList();
    }

    private static async Task<List<RalretraAttribute>> UnpackNestedAsync(List<RalretraAttribute> attributes, SelteDor selteDor, IMinimalParser minimalParser,
        CancellationToken cancellationToken)
    {
        var result = new List<RalretraAttribute>();
        foreach (var attribute in attributes)
        {
            // Only raw attributes whose data parses as a CBOR snapshot are candidates.
            if (attribute is RawRalretraAttribute raw && raw.RawData != null && CborSnapshot.TryParseCborSnapshot(raw.RawData, out _))
            {
                var nested = await GetCborSnapshotAsync(raw.RawData, minimalParser, selteDor, true, cancellationToken);
                if (nested.Success)
                {
                    // The raw attribute is kept inside the nested one; if the inner model cannot
                    // be loaded, the raw attribute is added unchanged below. The order of the
                    // input list is preserved.
                    result.Add(new NestedRalretraAttribute(raw, nested.Items));
                    continue;
                }
            }

            result.Add(attribute);
        }

        return result;
    }

    /// <summary>
    /// Keeps the low 16 bits, so the ids run 1 to 65535 and then 0. The int wrap keeps this
    /// continuous: 0x7FFFFFFF gives 0xFFFF, and the next value, 0x80000000, gives 0.
    /// </summary>
    private uint NextTransactionId() => (uint)Interlocked.Increment(ref _transactionId) & 0xFFFF;

    private async Task<T> WithLockAsync<T>(bool useLock, Func<Task<T>> action)
    {
        if (!useLock)
            return await action();

        // WaitAsync is given no token, so waiting for the lock cannot be cancelled. SemaphoreSlim
        // is not reentrant, so a locked action that takes the lock again never proceeds.
        await _communicationLock.WaitAsync();
        try
        {
            return await action();
        }
        finally
        {
            // In finally, so the slot is freed even when the action throws or is cancelled.
            _communicationLock.Release();
        }
    }

    private async Task<RalretraElement?> SendAsync(string message, CancellationToken cancellationToken, int timeoutMs, bool silent)
    {
        // Passes Model as read at send time.
        var response = await _alleZo.SendAsync(message, cancellationToken, timeoutMs, silent, Model);
        if (response == null || response.ResponseResult != ResponseResult.Ok)
        {
            // Missing and non-Ok responses are treated alike: logged unless silent, and returned
            // as null, which every caller treats as failure.
            _logger.IfLog(!silent, LogLevel.Warn, $"NativeAttributes command failed ({response?.ResponseResult.ToString() ?? "no response"}): {message}");
            return null;
        }

        return response;
    }

    /// <summary>
    /// Sends the command, then GetNext until endOfData, and checks the collected data against the
    /// crc32 the device sent (when it sent one).
    /// </summary>
    private async Task<NativeAttributeBinaryResult> ExecuteGetAsync(INativeAttributesCommand command, CancellationToken cancellationToken, int timeoutMs, bool silent,
        IProgress<int>? progress)
    {
        var data = new List<byte>();
        uint? crc32 = null;
        var message = command.GetCommandAsString();
        while (true)
        {
            var response = await SendAsync(message, cancellationToken, timeoutMs, silent);
            if (response == null)
            {
                return new NativeAttributeBinaryResult { Success = false, Error = "No valid response to " + message };
            }

            var parameters = response.OutParameters;
            // A response without a data parameter, or with null data, adds nothing but still
            // counts as a step.
            data.AddRange(parameters.TryGetValue("data", out var chunk) ? chunk.ValueAsByteArray ?? [] : []);
            // A crc32 of 0 is ignored; the last non-zero value received is the one checked.
            if (parameters.TryGetValue("crc32", out var crc) && crc.ValueAsUInt32 != 0)
                crc32 = crc.ValueAsUInt32;
            if (parameters.TryGetValue("totalLength", out var total) && total.ValueAsUInt32 > 0)
                progress?.Report((int)Math.Min(100, data.Count * 100L / total.ValueAsUInt32));

            // The loop stops when endOfData is true or absent, so a device that never sends it
            // ends the read after the first response.
            if (!parameters.TryGetValue("endOfData", out var endOfData) || endOfData.ValueAsBool)
                break;
            message = command.GetNextCommandAsString();
        }

        var bytes = data.ToArray();
        // The CRC covers the whole concatenated transfer. When the device sent no crc32, the data
        // is accepted unchecked.
        if (crc32 != null && Crc32.CalculateCrc32(bytes, 0) != crc32)
        {
            return new NativeAttributeBinaryResult { Success = false, Error = $"CRC32 mismatch: received 0x{crc32:X8}, calculated 0x{Crc32.CalculateCrc32(bytes, 0):X8}" };
        }

        // 100 is reported only on success.
        progress?.Report(100);
        return new NativeAttributeBinaryResult { Success = true, Data = bytes };
    }

    private async Task<ChecksumResult> ExecuteChecksumAsync(INativeAttributesCommand command, CancellationToken cancellationToken, int timeoutMs, bool silent)
    {
        var response = await SendAsync(command.GetCommandAsString(), cancellationToken, timeoutMs, silent);
        if (response == null || !response.OutParameters.TryGetValue("crc32", out var crc))
        {
            // Fails both when nothing valid came back and when the reply carries no crc32.
            return new ChecksumResult { Success = false, Error = "No checksum in response to " + command };
        }

        return new ChecksumResult { Success = true, Checksum = crc.ValueAsUInt32 };
    }

    /// <summary>
    /// Sends the first chunk with its command and the rest with the follow-up command; a chunk the
    /// device refuses (e.g. on a CRC32 mismatch at the end) fails the set.
    /// </summary>
    private async Task<NativeAttributeSetResult> ExecuteSetAsync(IReadOnlyList<INativeAttributesSetCommand> commands, CancellationToken cancellationToken, int timeoutMs,
        bool silent, int? endOfDataTimeoutMs)
    {
        for (var i = 0; i < commands.Count; i++)
        {
            // Only the first command opens the transfer; the rest are sent as follow-ups.
            var message = i == 0 ? commands[i].GetCommandAsString() : commands[i].GetNextCommandAsString();
            // Only the chunk flagged EndOfData gets the longer timeout.
            var timeout = commands[i].EndOfData ? endOfDataTimeoutMs ?? timeoutMs : timeoutMs;
            if (await SendAsync(message, cancellationToken, timeout, silent) == null)
            {
                // Chunks already sent stay sent, and the cache is kept. With 3 commands, a refused
                // second chunk reports "chunk 2 of 3".
                return new NativeAttributeSetResult { Success = false, Error = $"NativeAttributes set failed at chunk {i + 1} of {commands.Count}" };
            }
        }

        // The device data may now differ from any stored transfer. An empty command list also ends
        // here, as a success.
        _cache.Clear();
        return new NativeAttributeSetResult { Success = true };
    }
}
