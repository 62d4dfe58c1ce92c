/*
 * Describes a production packet with metadata, release notes, blob, id, state and state history;
 * marked obsolete in favor of RalretraBoxBundleModel.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

[Obsolete("This class is obsolete, use RalretraBoxBundleModel instead.")]
[JsonObject(MemberSerialization.OptIn)]
public class RalretraBoxProductionPacketModel {
    [JsonProperty("metadata")]
    public Metadata Metadata { get; set; }

    [JsonProperty("releasenotes")]
    public string ReleaseNotes { get; set; }

    [JsonProperty("blob")]
    public string Blob { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// Size is an int here but a long in RalretraBoxBundleModel, so sizes above int.MaxValue do not
    /// fit this type.
    /// </summary>
    [JsonProperty("size")]
    public int Size { get; set; }

    [JsonProperty("state")]
    public BundleState State { get; set; }

    [JsonProperty("stateHistory")]
    public IList<StateHistory> StateHistory { get; set; }
}
