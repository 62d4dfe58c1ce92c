using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

/// <summary>
/// Lookup record that ties factory, country and line data to one application bundle and the product
/// items it covers.
/// </summary>
public class LookupData {

    /// <summary>
    /// The unique id of the document.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }  // Unique ID for the document

    /// <summary>
    /// Name of the document.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }  // Name of the document

    /// <summary>
    /// Manufacturer of the board.
    /// </summary>
    [JsonProperty("factory")]
    public string Factory { get; set; }  // Manufacturer of the material

    /// <summary>
    /// Country where the board is produced.
    /// </summary>
    [JsonProperty("country")]
    public string Country { get; set; }  // Country where the material is produced

    /// <summary>
    /// Line name.
    /// </summary>
    [JsonProperty("line")]
    public string Line { get; set; }  // Production line where the material was used

    /// <summary>
    /// Key identifier for lookup data.
    /// </summary>
    [JsonProperty("key")]
    public string Key { get; set; }  // Optional key for any additional identification

    /// <summary>
    /// Value associated with the key.
    /// </summary>
    [JsonProperty("value")]
    public string Value { get; set; }  // Optional value for any additional identification

    /// <summary>
    /// Optional postfix for additional information.
    /// </summary>
    [JsonProperty("postfix")]
    public string PostFix { get; set; }  // Optional postfix for any additional identification

    /// <summary>
    /// Version of the lookup data.
    /// </summary>
    [JsonProperty("version")]
    public string Version { get; set; }  // Version of the lookup data

    /// <summary>
    /// The application it is referring to.
    /// </summary>
    [JsonProperty("applicationBundle")]
    public ProductItemBundle ApplicationBundle { get; set; }

    /// <summary>
    /// Product items served by this lookup entry; a null value is written as JSON null because no
    /// null handling is set.
    /// </summary>
    [JsonProperty("productItems")]
    public IList<ProductItem> ProductItems { get; set; }

}
