using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

/// <summary>
/// Opt-in serialization, so the two count properties are never written or read.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SecureConfigModelDefinition {

    [JsonProperty("platform")]
    public string Platform { get; set; }

    [JsonProperty("deviceTypes")]
    public IEnumerable<int> DeviceTypes { get; set; }

    [JsonProperty("deviceVariants")]
    public IEnumerable<int> DeviceVariants { get; set; }

    /// <summary>
    /// This field is only used to hold the values from client.
    /// Any <see cref="NumberOfBoards"/> values from client will be ignored and count of <see cref="BoardNames"/> will be used after deserialize.
    /// </summary>
    public int NumberOfBoards => BoardNames.Count();

    [JsonProperty("boardNames")]
    public IEnumerable<string> BoardNames { get; set; }

    /// <summary>
    /// This field is only used to hold the values from client.
    /// Any <see cref="NumberOfOptionalBoards"/> values from client will be ignored and count of <see cref="OptionalBoardNames"/> will be used after deserialize.
    /// </summary>
    public int NumberOfOptionalBoards => OptionalBoardNames.Count();

    [JsonProperty("optionalBoardNames")]
    public  IEnumerable<string> OptionalBoardNames { get; set; }

}
