/*
 * Holds a built-in JSON description of G4 handheld commands as one string constant. Each entry in
 * its methods array names a command and family, lists typed inParams and outParams, gives protocol
 * key/value pairs such as cmd and sub_cmd, and carries tags. The keys match what Utils reads from
 * a RalretraElement: GetProtcolInt would turn a value like "0xEA" into 234, GetProtocolBool checks
 * dynamic_length, and ReadParameter and GetByteSize work from each parameter's type and length.
 */
namespace JalveLor.Handheld.Battery.G4.Service
{
    /// <summary>
    /// The class only carries the constant; it does no parsing or sending of its own.
    /// </summary>
    public static class DefaultMethods
    {
        #region Non proxy messages
        /// <summary>
        /// Six methods: Connect, InitConnect8C and InitConnect8B have the same two uint8 in and out
        /// parameters and differ in cmd, family and tags, with Connect and InitConnect8B both on
        /// cmd 0x8B. ReadHwGeneration, GetApplicationPncBuildInfo and GetBootPncBuildInfo share cmd
        /// 0xEA, are told apart by sub_cmd, and each reply repeats sub_cmd as its first out
        /// parameter. If uint8 and ascii map to the UInt8 and Ascii sizes in GetByteSize, each
        /// build-info reply is 3 one-byte fields plus 10+2+10+12+10+40+8 text bytes, 95 bytes.
        /// </summary>
        public static readonly string handheld_electric_default_g4 = @"{
             ""header"":{},
            ""types"": [],
            ""methods"":[
                {
                    ""command"": ""Connect"",
                    ""family"": ""General"",
                    ""inParams"": [
                        {
                            ""name"" : ""d1"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""outParams"": [
                        {
                            ""name"" : ""program_id"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""protocol"": [
                        {
                            ""key"" : ""cmd"",
                            ""value"" : ""0x8B""
                        },
                        {
                            ""key"" : ""dynamic_length"",
                            ""value"" : true
                        }
                    ],
                    ""tags"" : [
                        ""break""
                    ]
                },
                {
                    ""command"": ""InitConnect8C"",
                    ""family"": ""proxy"",
                    ""description"": ""G1 HedgeTrimmer"",
                    ""inParams"": [
                        {
                            ""name"" : ""d1"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""outParams"": [
                        {
                            ""name"" : ""program_id"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""protocol"": [
                        {
                            ""key"" : ""cmd"",
                            ""value"" : ""0x8C""
                        },
                        {
                            ""key"" : ""dynamic_length"",
                            ""value"" : true
                        }
                    ],
                    ""tags"" : [
                        ""break"",
                        ""dynamic_length""
                    ]
                },
                {
                    ""command"": ""InitConnect8B"",
                    ""family"": ""Proxy"",
                    ""description"": ""G2 and G4"",
                    ""inParams"": [
                        {
                            ""name"" : ""d1"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""outParams"": [
                        {
                            ""name"" : ""program_id"",
                            ""type"" : ""uint8""
                        },
                        {
                            ""name"" : ""d0"",
                            ""type"" : ""uint8""
                        }
                    ],
                    ""protocol"": [
                        {
                            ""key"" : ""cmd"",
                            ""value"" : ""0x8B""
                        },
                        {
                            ""key"" : ""dynamic_length"",
                            ""value"" : true
                        }
                    ],
                    ""tags"" : [
                        ""break"",
                        ""dynamic_length""
                    ]
                },
                {
                  ""command"": ""ReadHwGeneration"",
                  ""family"": ""General"",
                  ""inParams"": [],
                  ""outParams"": [
                    {
                      ""name"": ""sub_cmd"",
                      ""type"": ""uint8""
                    },
                    {
                      ""name"": ""hw_gen"",
                      ""type"": ""uint8""
                    }
                  ],
                  ""protocol"": [
                    {
                      ""key"": ""cmd"",
                      ""value"": ""0xEA""
                    },
                    {
                      ""key"": ""sub_cmd"",
                      ""value"": ""0xCC""
                    }
                  ]
                },
                {
                ""family"": ""Mc"",
                ""command"": ""GetApplicationPncBuildInfo"",
                ""description"": ""Read the specified sub unit PNC text, rev letter and build identification."",
                ""protocol"": [
                    {
                    ""key"": ""cmd"",
                    ""value"": ""0xEA""
                    },
                    {
                    ""key"": ""sub_cmd"",
                    ""value"": ""0xDC""
                    }
                ],
                ""inParams"": [
                    {
                    ""name"": ""sub_unit_id"",
                    ""type"": ""uint8""
                    }
                ],
                ""outParams"": [
                    {
                    ""name"": ""sub_cmd"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""sub_unit_id"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""error_code"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""pnc"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""revLetter"",
                    ""type"": ""ascii"",
                    ""length"": 2
                    },
                    {
                    ""name"": ""version"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""buildDate"",
                    ""type"": ""ascii"",
                    ""length"": 12
                    },
                    {
                    ""name"": ""buildTime"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""gitHash"",
                    ""type"": ""ascii"",
                    ""length"": 40
                    },
                    {
                    ""name"": ""jenkinsBuildNumber"",
                    ""type"": ""ascii"",
                    ""length"": 8
                    }
                ],
                ""tags"": []
                },
                {
                ""family"": ""Mc"",
                ""command"": ""GetBootPncBuildInfo"",
                ""description"": ""Reads the bootloader PNC text, rev letter and build identification."",
                ""protocol"":[
                    {
                        ""key"": ""cmd"",
                        ""value"": ""0xEA""
                    },
                    {
                        ""key"":""sub_cmd"",
                        ""value"": ""0xD6""
                    }
                    ],
                ""inParams"": [
                    {
                    ""name"": ""cpu_nr"",
                    ""type"": ""uint8""
                    }
                ],
                ""outParams"": [
                    {
                    ""name"": ""sub_cmd"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""cpu_nr"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""error_code"",
                    ""type"": ""uint8""
                    },
                    {
                    ""name"": ""pnc"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""revLetter"",
                    ""type"": ""ascii"",
                    ""length"": 2
                    },
                    {
                    ""name"": ""version"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""buildDate"",
                    ""type"": ""ascii"",
                    ""length"": 12
                    },
                    {
                    ""name"": ""buildTime"",
                    ""type"": ""ascii"",
                    ""length"": 10
                    },
                    {
                    ""name"": ""gitHash"",
                    ""type"": ""ascii"",
                    ""length"": 40
                    },
                    {
                    ""name"": ""jenkinsBuildNumber"",
                    ""type"": ""ascii"",
                    ""length"": 8
                    }
                ],
      ""tags"":[]
    }
            ]
        }";
        #endregion
    }
}
