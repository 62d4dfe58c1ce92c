/*
 * Login levels for one operation, used for Read and Write in RalretraAttributeV2Protocol.
 */
using System.Collections.Generic;

namespace JalveLor.RalretraParser {
  public class RalretraAttributeOperationProtocol {
    public IReadOnlyList<RalretraLoginLevel> LoginLevels { get; set; }
  }
}
