/*
 * Wraps a single RalretraAttributeKind value that gives an attribute's kind.
 */
namespace JalveLor.RalretraParser {
  public class RalretraAttributeType {
    public RalretraAttributeKind Kind { get; set; }
  }
}
