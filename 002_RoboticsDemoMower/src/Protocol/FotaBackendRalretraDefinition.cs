/*
 * Holds a second protocol definition as JSON text under the label FotaBackendDefinition. It
 * repeats six LinkManager methods of the default definition and adds a BackendRegistration family
 * with two methods. RegisterWithSerial takes a uint32 serialNumber and returns a byteArray
 * challenge of length "32". ChallengeResponse takes a byteArray challengeResponse of length "256"
 * and returns a bool registrationSuccessful. Their descriptions have the second answer the
 * challenge the first starts, so they run in that order. Both use msgType "4098" with subCmd "0"
 * and "1" rather than request and response ids.
 */
namespace Robotics.DemoMower.Protocol
{
    /// <summary>
    /// Unlike DefaultRalretraDefinition, this class is not static, so instances can be created, but
    /// it has only static fields and an instance holds nothing of its own. Both fields are public
    /// and writable, not readonly or constant. Any code in the assembly can replace the label or
    /// the JSON, and every later reader gets the replaced value instead of the literal below.
    /// </summary>
    internal class FotaBackendRalretraDefinition
    {
        /// <summary>
        /// Unlike the default definition's label, this one carries no .json extension. Code that
        /// tells the two definitions apart by Name must match this exact text.
        /// </summary>
        public static string Name = "FotaBackendDefinition";

        /// <summary>
        /// Raw string literal with its closing quotes far to the right, so every JSON line must
        /// start at that column or further or compilation fails; moving the quotes changes how much
        /// leading space is stripped. Compared with the default definition, this list drops
        /// GetVersionString, DeleteLink and CreateLinkReq. It adds CreateLink, which takes a uint32
        /// newLinkId and uses requestId 0 with responseId 1. Its SetProtocol returns result and
        /// protocol without a leading responseId output. Connect (20/21), Discover (18/19), Ping
        /// (22/23) and GetNodeName (msgType "96", subCmd "10") keep the same protocol values. Only
        /// the two BackendRegistration methods carry a description and a one-entry tags list.
        /// </summary>
        public static string Definition = """
                                          {
                                            "methods": [
                                              {
                                                "command": "Connect",
                                                "family": "LinkManager",
                                                "inParams": [
                                                  {
                                                    "name": "linkId",
                                                    "type": "uint32"
                                                  },
                                                  {
                                                    "name": "nodeType",
                                                    "type": "uint32"
                                                  },
                                                  {
                                                    "name": "name",
                                                    "type": "ascii",
                                                    "length": 0
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "responseId",
                                                    "type": "uint8"
                                                  },
                                                  {
                                                    "name": "newLinkId",
                                                    "type": "uint32"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "linked",
                                                    "value": "true"
                                                  },
                                                  {
                                                    "key": "requestId",
                                                    "value": 20
                                                  },
                                                  {
                                                    "key": "responseId",
                                                    "value": 21
                                                  }
                                                ]
                                              },
                                              {
                                                "command": "Discover",
                                                "family": "LinkManager",
                                                "inParams": [
                                                  {
                                                    "name": "tracebackId",
                                                    "type": "uint32"
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "responseId",
                                                    "type": "uint8"
                                                  },
                                                  {
                                                    "name": "tracebackId",
                                                    "type": "uint32"
                                                  },
                                                  {
                                                    "name": "nodeType",
                                                    "type": "uint32"
                                                  },
                                                  {
                                                    "name": "nodeName",
                                                    "type": "ascii",
                                                    "length": 0
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "linked",
                                                    "value": "true"
                                                  },
                                                  {
                                                    "key": "requestId",
                                                    "value": 18
                                                  },
                                                  {
                                                    "key": "responseId",
                                                    "value": 19
                                                  }
                                                ]
                                              },
                                              {
                                                "command": "SetProtocol",
                                                "family": "LinkManager",
                                                "inParams": [
                                                  {
                                                    "name": "protocol",
                                                    "type": "uint8"
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "result",
                                                    "type": "uint8"
                                                  },
                                                  {
                                                    "name": "protocol",
                                                    "type": "uint8"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "linked",
                                                    "value": "true"
                                                  },
                                                  {
                                                    "key": "requestId",
                                                    "value": 8
                                                  },
                                                  {
                                                    "key": "responseId",
                                                    "value": 9
                                                  }
                                                ]
                                              },
                                              {
                                                "elementType": "function",
                                                "family": "LinkManager",
                                                "command": "GetNodeName",
                                                "inParams": [],
                                                "outParams": [
                                                  {
                                                    "name": "nodeName",
                                                    "type": "ascii",
                                                    "length": "-1"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "msgType",
                                                    "value": "96"
                                                  },
                                                  {
                                                    "key": "subCmd",
                                                    "value": "10"
                                                  }
                                                ]
                                              },
                                              {
                                                "command": "CreateLink",
                                                "family": "LinkManager",
                                                "inParams": [
                                                  {
                                                    "name": "newLinkId",
                                                    "type": "uint32"
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "result",
                                                    "type": "uint8"
                                                  },
                                                  {
                                                    "name": "newLinkId",
                                                    "type": "uint32"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "linked",
                                                    "value": "true"
                                                  },
                                                  {
                                                    "key": "requestId",
                                                    "value": 0
                                                  },
                                                  {
                                                    "key": "responseId",
                                                    "value": 1
                                                  }
                                                ]
                                              },
                                              {
                                                "command": "Ping",
                                                "family": "LinkManager",
                                                "inParams": [],
                                                "outParams": [],
                                                "protocol": [
                                                  {
                                                    "key": "linked",
                                                    "value": "true"
                                                  },
                                                  {
                                                    "key": "requestId",
                                                    "value": 22
                                                  },
                                                  {
                                                    "key": "responseId",
                                                    "value": 23
                                                  }
                                                ]
                                              },
                                              {
                                                "elementType": "function",
                                                "family": "BackendRegistration",
                                                "description": "Initiates registration of new device to backend, using serial number.",
                                                "command": "RegisterWithSerial",
                                                "tags": [
                                                  "AmcBackendApi"
                                                ],
                                                "inParams": [
                                                  {
                                                    "name": "serialNumber",
                                                    "type": "uint32"
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "challenge",
                                                    "type": "byteArray",
                                                    "length": "32"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "msgType",
                                                    "value": "4098"
                                                  },
                                                  {
                                                    "key": "subCmd",
                                                    "value": "0"
                                                  }
                                                ]
                                              },
                                              {
                                                "elementType": "function",
                                                "family": "BackendRegistration",
                                                "description": "Responds to a registration challenge.",
                                                "command": "ChallengeResponse",
                                                "tags": [
                                                  "AmcBackendApi"
                                                ],
                                                "inParams": [
                                                  {
                                                    "name": "challengeResponse",
                                                    "type": "byteArray",
                                                    "length": "256"
                                                  }
                                                ],
                                                "outParams": [
                                                  {
                                                    "name": "registrationSuccessful",
                                                    "type": "bool"
                                                  }
                                                ],
                                                "protocol": [
                                                  {
                                                    "key": "msgType",
                                                    "value": "4098"
                                                  },
                                                  {
                                                    "key": "subCmd",
                                                    "value": "1"
                                                  }
                                                ]
                                              }
                                            ]
                                          }
                                          """;
    }
}
