/*
 * Maps product data from JSON: a product lists model names and groups of product numbers, and each
 * group carries a device model of three integers. A product item ties a bundle, a station type,
 * customer product numbers, number groups, nodes and external data together, so one item records
 * which bundle belongs to which products and boards.
 */
using System.Collections.Generic;
using JalveLor.Robotics.Cloud.ProductionPackets;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public class Product {

    [JsonProperty("models")]
    public IList<string> Models { get; set; }

    [JsonProperty("productNumberGroups")]
    public IList<ProductNumberGroup> ProductNumberGroups { get; set; }

}

public class ProductNumberGroup {
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("descriptiveName")]
    public string DescriptiveName { get; set; }

    [JsonProperty("items")]
    public IList<string> Items { get; set; }

    [JsonProperty("model")]
    public ProductNumberGroupDeviceModel Model { get; set; }
}

/// <summary>
/// The C# names differ from the JSON keys "group", "type" and "variant", which are the same keys
/// MetadataConfig reads into Group, Type and Variant.
/// </summary>
public class ProductNumberGroupDeviceModel {
    [JsonProperty("group")]
    public int DeviceGroup { get; set; }

    [JsonProperty("type")]
    public int DeviceType { get; set; }

    [JsonProperty("variant")]
    public int DeviceVariant { get; set; }
}

public class ProductItem {

    [JsonProperty("id")]
    public string Id { get; set; }
    
    [JsonProperty("bundle")]
    public ProductItemBundle Bundle { get; set; }
    
    /// <summary>
    /// The type of station to use this product item with.
    /// </summary>
    [JsonProperty("stationType")]
    public StationType StationType { get; set; }
    
    /// <summary>
    /// Customer product numbers that represent this product item.
    /// </summary>
    [JsonProperty("productnumbers")]
    public IList<string> ProductNumbers { get; set; }
    
    [JsonProperty("productNumberGroups")]
    public IList<ProductNumberGroup> ProductNumberGroups { get; set; }
    
    [JsonProperty("nodes")]
    public IList<Node> Nodes { get; set; }
    
    [JsonProperty("external")]
    public External External { get; set; }

    [JsonProperty("models")]
    public IList<string> Models { get; set; }

}
