/*
 * Data-collector output types built on DeviceConfiguration. A sample adds a timestamp, and the
 * model holds a "samples" list that starts empty. An internal variant keeps its source CBOR
 * object, which must be non-null and is left out of JSON.
 */
using System;
using System.Collections.Generic;
using Dahomey.Cbor.ObjectModel;
using Newtonsoft.Json;
using JalveLor.Robotics.Cloud.Configuration;

namespace JalveLor.AlleZo.EmbeddedConfig;

public class DataCollectorOutputItem : DeviceConfiguration
{
    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }
}

class DetailedDataCollectorOutputItem : DeviceConfiguration
{
    internal DetailedDataCollectorOutputItem(CborObject cborObjectReference)
    {
        CborObjectReference = cborObjectReference ?? throw new ArgumentNullException(nameof(cborObjectReference));
    }

    [JsonIgnore]
    internal CborObject CborObjectReference { get; }
}

public class DataCollectorOutputModel
{
    [JsonProperty("samples")]
    public List<DataCollectorOutputItem> Samples { get; set; } = new List<DataCollectorOutputItem>();
}
