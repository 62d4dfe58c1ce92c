/*
 * Supplies a hard-coded JSON model, held in one verbatim string constant, that covers five
 * LinkManager methods: Connect, GetVersionString, Discover, SetProtocol and GetNodeName. Three of
 * them are marked linked "true" and are addressed by a requestId and responseId pair; the other
 * two carry a msgType and subCmd instead. Inside the @ string each doubled quote is one JSON
 * quote, so edits must keep that doubling for the text to remain valid JSON.
 */
namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// In every linked entry the response id is the request id plus one: Connect 20 and 21,
    /// Discover 18 and 19, SetProtocol 8 and 9, and each lists a uint8 responseId as its first
    /// out-parameter, ahead of its payload fields, for Connect a uint32 newLinkId. The other two
    /// share msgType "96" and differ only by subCmd, "0" for GetVersionString, which is marked
    /// linked "false", and "10" for GetNodeName, which has no linked key. The kinds of value vary:
    /// requestId and responseId are JSON numbers, while linked, msgType and subCmd are strings.
    /// Discover takes a tracebackId and returns one, along with nodeType and nodeName.
    /// </summary>
    public static class MinimalLinkModel
    {
        /// <summary>
        /// Just enough model to discover, connect, set the payload type of, name and version a node
        /// before its full model is loaded.
        /// </summary>
        public const string MinimalModel = @"{
  ""methods"": [
    {
      ""command"": ""Connect"",
      ""family"": ""LinkManager"",
      ""inParams"": [
        {
          ""name"": ""linkId"",
          ""type"": ""uint32""
        },
        {
          ""name"": ""nodeType"",
          ""type"": ""uint32""
        },
        {
          ""name"": ""name"",
          ""type"": ""ascii"",
          ""length"": 0
        }
      ],
      ""outParams"": [
        {
          ""name"": ""responseId"",
          ""type"": ""uint8""
        },
        {
          ""name"": ""newLinkId"",
          ""type"": ""uint32""
        }
      ],
      ""protocol"": [
        {
          ""key"": ""linked"",
          ""value"": ""true""
        },
        {
          ""key"": ""requestId"",
          ""value"": 20
        },
        {
          ""key"": ""responseId"",
          ""value"": 21
        }
      ]
    },
    {
      ""command"": ""GetVersionString"",
      ""family"": ""LinkManager"",
      ""inParams"": [],
      ""outParams"": [
        {
          ""name"": ""versionString"",
          ""type"": ""ascii"",
          ""lengt"": 0
        }
      ],
      ""protocol"": [
        {
          ""key"": ""linked"",
          ""value"": ""false""
        },
        {
          ""key"": ""msgType"",
          ""value"": ""96""
        },
        {
          ""key"": ""subCmd"",
          ""value"": ""0""
        }
      ]
    },
    {
      ""command"": ""Discover"",
      ""family"": ""LinkManager"",
      ""inParams"": [
        {
          ""name"": ""tracebackId"",
          ""type"": ""uint32""
        }
      ],
      ""outParams"": [
        {
          ""name"": ""responseId"",
          ""type"": ""uint8""
        },
        {
          ""name"": ""tracebackId"",
          ""type"": ""uint32""
        },
        {
          ""name"": ""nodeType"",
          ""type"": ""uint32""
        },
        {
          ""name"": ""nodeName"",
          ""type"": ""ascii"",
          ""lengt "": 0
        }
      ],
      ""protocol"": [
        {
          ""key"": ""linked"",
          ""value"": ""true""
        },
        {
          ""key"": ""requestId"",
          ""value"": 18
        },
        {
          ""key"": ""responseId"",
          ""value"": 19
        }
      ]
    },
    {
      ""command"": ""SetProtocol"",
      ""family"": ""LinkManager"",
      ""inParams"": [
        {
          ""name"": ""protocol"",
          ""type"": ""uint8""
        }
      ],
      ""outParams"": [
        {
          ""name"": ""responseId"",
          ""type"": ""uint8""
        },
        {
          ""name"": ""result"",
          ""type"": ""uint8""
        },
        {
          ""name"": ""protocol"",
          ""type"": ""uint8""
        }
      ],
      ""protocol"": [
        {
          ""key"": ""linked"",
          ""value"": ""true""
        },
        {
          ""key"": ""requestId"",
          ""value"": 8
        },
        {
          ""key"": ""responseId"",
          ""value"": 9
        }
      ]
    },
    {
      ""elementType"": ""function"",
      ""family"": ""LinkManager"",
      ""command"": ""GetNodeName"",
      ""inParams"": [],
      ""outParams"": [
        {
          ""name"": ""nodeName"",
          ""type"": ""ascii"",
          ""length"": ""-1""
        }
      ],
      ""protocol"": [
        {
          ""key"": ""msgType"",
          ""value"": ""96""
        },
        {
          ""key"": ""subCmd"",
          ""value"": ""10""
        }
      ]
    }
  ]
}";

    }
}
