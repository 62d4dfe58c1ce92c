/*
 * Builds a CborSnapshot from a device configuration and writes it to a file. ConvertToCborSnapshot
 * loads the Ralretra model that one node names, looks up each configured attribute in that model,
 * writes the configured parameter values into it and wraps it as a NativeAttribute. Indexed
 * attributes also get a list id and index. SaveToFileAsync then serializes the attributes model on
 * its own to get its length and CRC32, stores both on the snapshot, and serializes the whole
 * snapshot into the output file.
 */
using System.Threading;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Seltedor;
using JalveLor.Robotics.Cloud.Configuration;
using JalveLor.RalretraParser;
using static JalveLor.Extensions;

namespace JalveLor.NativeAttributes;
public static class CborSnapshotService
{
    /// <summary>
    /// Converts a DeviceConfiguration to a CBOR snapshot. The device configuration needs to have exactly 1 node named Main, that is of type RalretraModel, with your attribute configuration for the snapshot.
    /// </summary>
    /// <param name="deviceConfiguration">Your device configuration</param>
    /// <param name="parser">Optional: Specify a specific JalveLor Parser-instance to parse your device-instance</param>
    /// <param name="optionalCancellationToken">Optional cancellation token</param>
    public static async Task<CborSnapshot> ConvertToCborSnapshot(DeviceConfiguration deviceConfiguration, Parser? parser = null, SelteDor? selteDor = null, CancellationToken? optionalCancellationToken = null)
    {
        // Only a parser created here is disposed in the finally block; a parser passed in by the
        // caller stays open.
        var shouldDisposeParser = parser is null;
        parser ??= new Parser();
        selteDor ??= new SelteDor(parser);

        var cancellationToken = optionalCancellationToken ?? CancellationToken.None;

        try
        {
            // The node named "Main" is used if there is one, otherwise the first node; First()
            // throws when the configuration has no nodes at all.
            var node = deviceConfiguration.Nodes.FirstOrDefault(n => n.Name == "Main") ?? deviceConfiguration.Nodes.First();

            var ralretraModel = await parser.LoadModelAsync(node.RalretraDefinitionFile, cancellationToken);
            if (ralretraModel is null)
            {
                throw new JalveLorCborConversionException("Could not find RalretraModel: " + node.RalretraDefinitionFile);
            }

            var nativeAttributes = new List<NativeAttribute>();

            foreach (var configAttribute in node.Attributes)
            {
                // An attribute matches only when both family and name are equal, and the first
                // match wins.
                var attribute = ralretraModel.Attributes.FirstOrDefault(a => a.Family == configAttribute.Family && a.Name == configAttribute.Name);
                if (attribute is null)
                {
                    throw new JalveLorCborConversionException($"Could not find attribute {configAttribute.Family}.{configAttribute.Name} under {node.RalretraDefinitionFile}");
                }

                if (configAttribute.Values is not null)
                {
                    foreach (var valueConfig in configAttribute.Values)
                    {
                        // Each configured parameter must already exist on the model attribute, so
                        // a misspelled parameter stops the whole conversion instead of being
                        // skipped.
                        if (!attribute.Parameters.TryGetValue(valueConfig.Parameter, out var argument))
                        {
                            throw new JalveLorCborConversionException($"Could not find parameter {valueConfig.Parameter} under {configAttribute.Family}.{configAttribute.Name} under {node.RalretraDefinitionFile}");
                        }

                        // The value is written into the loaded model's attribute before it is
                        // wrapped below, so the NativeAttribute is built from the configured
                        // values.
                        argument.Value = valueConfig.Value;
                    }
                }

                // Both protocol ids are required, and the check runs after the values are applied.
                if (string.IsNullOrEmpty(attribute.Protocol.FamilyId) || string.IsNullOrEmpty(attribute.Protocol.AttributeId))
                {
                    throw new JalveLorCborConversionException($"Attribute {attribute.Family}.{attribute.Name} did not contain a valid Protocol node, in {node.RalretraDefinitionFile}");
                }

                var nativeAttribute = new NativeAttribute(attribute);

                // ListId and Index are set only when the configuration gives an index; otherwise
                // they keep whatever NativeAttribute sets by default.
                if (!string.IsNullOrEmpty(configAttribute.Index))
                {
                    // The attribute list is found by comparing its index parameter's type name
                    // with the attribute's index parameter type name.
                    var attributeList = ralretraModel.AttributeLists.FirstOrDefault(al => al.IndexParam.Type.Name == attribute.IndexParameter.Type.Name);
                    if (attributeList is null)
                    {
                        throw new JalveLorCborConversionException("Could not find an AttributeList matching parameter typename: " + attribute.IndexParameter.Type.Name);
                    }

                    nativeAttribute.ListId = attributeList.GetListIndex();
                    // uint.Parse throws if the configured index is not a non-negative decimal
                    // number within the uint range.
                    nativeAttribute.Index = uint.Parse(configAttribute.Index);
                }

                nativeAttributes.Add(nativeAttribute);
            }

            var attributesModel = new NativeAttributesListModel(nativeAttributes);

            return new()
            {
                SoftwareVersion = node.RalretraDefinitionFile,
                AttributesModel = attributesModel
            };
        }
        finally
        {
            if (shouldDisposeParser)
            {
                parser.Dispose();
            }
        }
    }

    /// <summary>
    /// This mutates the snapshot passed in: its Length and Crc32 are overwritten before it is
    /// written out.
    /// </summary>
    public static async Task SaveToFileAsync(CborSnapshot cborSnapshot, string outputFilePath)
    {
        // The length and checksum cover only the serialized attributes model, not the outer
        // snapshot.
        var valuesCborData = CborDahomeyDecoder.Serialize(cborSnapshot.AttributesModel);
        var crc32 = Crc32.CalculateCrc32(valuesCborData);

        // Length and Crc32 must be set before the snapshot is serialized below, or the file would
        // carry the old values.
        cborSnapshot.Length = (uint)valuesCborData.Length;
        cborSnapshot.Crc32 = crc32;

        // File.Create replaces any existing file at this path.
        using var outputFile = System.IO.File.Create(outputFilePath);
        await Dahomey.Cbor.Cbor.SerializeAsync(cborSnapshot, outputFile);
    }
}
