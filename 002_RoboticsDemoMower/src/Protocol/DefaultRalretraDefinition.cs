/*
 * Holds the built-in protocol definition as one JSON text with a file-style label. The JSON lists
 * eight methods of the LinkManager family, each with a command name, typed input and output
 * parameters and a list of protocol keys. Methods whose protocol sets linked to "true" carry a
 * requestId and responseId pair. GetVersionString and GetNodeName instead carry msgType "96", the
 * same value as LinkManagerFamily in LegacyMessageHandler, with a subCmd. Nothing here parses the
 * text; whatever reads Definition gets it as a single string.
 */
namespace Robotics.DemoMower.Protocol
{
    /// <summary>
    /// Static and internal, so only this assembly reaches it and nothing creates instances. Both
    /// members are public static fields, not constants or readonly fields. Any code in the assembly
    /// can assign a new label or a new JSON text, and every later reader then sees that value
    /// rather than the literal below. FotaBackendRalretraDefinition has the same two-field shape,
    /// Name and Definition, holding a different method list.
    /// </summary>
    internal static class DefaultRalretraDefinition
    {
        /// <summary>
        /// The JSON has no name field of its own, so this label is the only name that travels with
        /// the definition. It ends in .json, unlike the label of FotaBackendRalretraDefinition.
        /// </summary>
        public static string Name = "LinkManager_v5_rc1.json";

        /// <summary>
        /// Raw string literal: the closing quotes set how much leading space the compiler strips,
        /// so every content line must stay indented at least that far or the file does not compile,
        /// and inner quotes need no escaping. Values mix JSON numbers and strings. requestId and
        /// responseId are numbers, such as 20 and 21 for Connect, while linked, msgType and subCmd
        /// are strings. Connect's name input gives its length as the number 0, but GetNodeName's
        /// output gives it as the string "-1". Only GetNodeName carries elementType "function", and
        /// it has no linked key.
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
                    "command": "GetVersionString",
                    "family": "LinkManager",
                    "inParams": [],
                    "outParams": [
                        {
                            "name": "versionString",
                            "type": "ascii",
                            "lengt": 0
                        }
                    ],
                    "protocol": [
                        {
                            "key": "linked",
                            "value": "false"
                        },
                        {
                            "key": "msgType",
                            "value": "96"
                        },
                        {
                            "key": "subCmd",
                            "value": "0"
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
                            "lengt ": 0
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
                    "command": "DeleteLink",
                    "family": "LinkManager",
                    "inParams": [
                        {
                            "name": "linkId",
                            "type": "uint32"
                        }
                    ],
                    "outParams": [
                        {
                            "name": "result",
                            "type": "uint8"
                        },
                        {
                            "name": "deleteLinkId",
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
                            "value": 2
                        },
                        {
                            "key": "responseId",
                            "value": 3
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
                            "name": "responseId",
                            "type": "uint8"
                        },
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
                    "command": "CreateLinkReq",
                    "family": "LinkManager",
                    "inParams": [
                        {
                            "name": "result",
                            "type": "uint8"
                        },
                        {
                            "name": "newLinkId",
                            "type": "uint32"
                        }
                    ],
                    "outParams": [
                        {
                            "name": "messageId",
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
                            "value": 1
                        },
                        {
                            "key": "responseId",
                            "value": 0
                        }
                    ]
                }
            ]
        }
        """;
    }
}
