namespace JalveLor.Protocols.Seltedor
{
    public static class SeltedorRalretraDefinition
    {
        /// <summary>
        /// Just enough model for the legacy protocol to probe a device, ask whether it speaks the
        /// linked packet type (0xFD) and read its version before its full model is loaded.
        /// </summary>
        public const string Minimal = @"{
  ""methods"": [
    {
      ""command"": ""GetCurrentStatusKeepAlive"",
      ""family"": ""StatusCommands"",
      ""inParams"": [],
      ""outParams"": [],
      ""protocol"": [
        {
          ""key"": ""msgType"",
          ""value"": ""0x12""
        },
        {
          ""key"": ""subCmd"",
          ""value"": ""0x80""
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
          ""length"": 0
        }
      ],
      ""protocol"": [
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
      ""command"": ""IsPacketTypeSupported"",
      ""family"": ""LinkManager"",
      ""inParams"": [
        {
          ""name"": ""packetType"",
          ""type"": ""uint8""
        }
      ],
      ""outParams"": [
        {
          ""name"": ""isSupported"",
          ""type"": ""uint8""
        }
      ],
      ""protocol"": [
        {
          ""key"": ""msgType"",
          ""value"": ""96""
        },
        {
          ""key"": ""subCmd"",
          ""value"": ""6""
        }
      ]
    }
  ]
}";
    }
}
