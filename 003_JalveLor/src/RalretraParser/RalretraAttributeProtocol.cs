using Newtonsoft.Json;
using JalveLor.Exceptions;

namespace JalveLor.RalretraParser
{
  /// <summary>
  /// The RalretraAttributeProtocol contains the familyId and the attributeId for
  /// the transport protocol where the attribute is used.
  /// </summary>
  public class RalretraAttributeProtocol
  {
    [JsonProperty("familyId")]
    [System.Text.Json.Serialization.JsonPropertyName("familyId")]
    public string FamilyId { get; set; } = string.Empty;

    [JsonProperty("attributeId")]
    [System.Text.Json.Serialization.JsonPropertyName("attributeId")]
    public string AttributeId { get; set; } = string.Empty;

    [JsonProperty("rawOnly")]
    [System.Text.Json.Serialization.JsonPropertyName("rawOnly")]
    public bool RawOnly { get; set; }

    /// <summary>
    /// Not serialized; it is derived from the two id strings on every read.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [JsonIgnore]
    public bool IsValid
    {
      get
      {
        // Null and empty both count as missing; the strings are not checked to be numeric here.
        if (string.IsNullOrEmpty(FamilyId) || string.IsNullOrEmpty(AttributeId))
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }

    /// <summary>
    /// Throws JalveLorException when either id is missing. short.Parse can still throw for text that
    /// is not a number or lies outside -32768..32767.
    /// </summary>
    internal short GetFamilyId()
    {
      if (!IsValid)
      {
        throw new JalveLorException("Cannot convert invalid RalretraAttributeProtocol");
      }

      return short.Parse(FamilyId);
    }

    internal short GetAttributeId()
    {
      if (!IsValid)
      {
        throw new JalveLorException("Cannot convert invalid RalretraAttributeProtocol");
      }

      return short.Parse(AttributeId);
    }
  }

  /// <summary>
  /// Adds per-operation login levels for read and write; either may be null.
  /// </summary>
  public class RalretraAttributeV2Protocol: RalretraAttributeProtocol
  {
    public RalretraAttributeOperationProtocol Read {get; set;}
    public RalretraAttributeOperationProtocol Write {get; set;}
  }
}
