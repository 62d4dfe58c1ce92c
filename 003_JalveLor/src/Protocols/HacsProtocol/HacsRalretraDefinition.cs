/*
 * Holds a command-and-event table for the HacsProto family as one constant text block, written in
 * JSON form inside a C# raw string literal. Each method entry pairs a command name with a
 * "commandString" protocol value shaped like command-line options. Any inputs it has carry a tag
 * flag such as "-i", "-n" or "-d", and every entry declares one ascii "resultString" output with
 * length "0". The events section maps event names to "eventString" values in the same option
 * style, each with one ascii "resultString" parameter. No logic runs here; the text is reached
 * only through the static field.
 */
using System;
using System.Linq;

namespace JalveLor.Protocols.HacsProtocol
{
    /// <summary>
    /// Static holder whose only member is the definition text, so the table is shared without
    /// creating an instance. The type does no parsing or validation of its own, so a malformed edit
    /// inside the text still compiles without error. Because the field is readonly and strings are
    /// immutable, the text cannot be changed at runtime once the type has been initialized.
    /// </summary>
    public static class HacsRalretraDefinition
    {
        /// <summary>
        /// Raw string literal: inner double quotes need no escaping, and the text starts after the
        /// newline that follows the opening delimiter, so it begins with a line break. The closing
        /// delimiter sits at column zero, so no indentation is stripped; indenting it would require
        /// every non-blank content line to be indented at least as far. Some entries share option
        /// strings: Init, IsConnected and CheckStatus all carry "--device is-connected",
        /// UpdateEvent reuses FwUpdate's "--fw_update update", and UpdateAbortEvent reuses
        /// FwUpdateAbort's "--fw_update abort-dfu". Editing one of these values leaves its twins
        /// unchanged.
        /// </summary>
        public static readonly String Minimal = """

        {
        "header":{},
        "types": [],
        "methods":[
            {
                "command": "SocketStop",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--socket stop"
                    }
                ]
            },
            {
                "command": "FwUpdateAbort",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--fw_update abort-dfu"
                    }
                ]
            },
            {
                "command": "FwUpdate",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "filePath",
                        "type": "ascii",
                        "tags": ["-i"]
                      }
                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--fw_update update"
                    }
                ]
            },
            {
                "command": "FwUpdateGetVer",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--fw_update get-version"
                    }
                ]
            },
            {
                "command": "GetPcbHids",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-pcb-hids"
                    }
                ]
            },
            {
                "command": "GetSn",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-sn"
                    }
                ]
            },
            {
                "command": "GetPnc",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-pnc"
                    }
                ]
            },
            {
                "command": "GetHid",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-hid"
                    }
                ]
            },
            {
                "command": "GetPartNum",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-partnum"
                    }
                ]
            },
            {
                "command": "GetIpr",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-ipr"
                    }
                ]
            },
            {
                "command": "GetHidFromPnc",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "pncString",
                        "type": "ascii",
                        "tags": ["-n"]
                      }

                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-pcb-hid-from-pnc"
                    }
                ]
            },
            {
                "command": "SetPcbHid",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "pcbHidString",
                        "type": "ascii",
                        "tags": ["-n"]
                      }
                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss set-pcb-hid"
                    }
                ]
            },
            {
                "command": "Connect",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device connect"
                    }
                ]
            },
            {
                "command": "ConnectId",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "Id",
                        "type": "ascii",
                        "tags": ["-d"]
                      }
                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device connect-device"
                    }
                ]
            },
            {
                "command": "ConnectUsbSerialNum",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "UsbSerialNumber",
                        "type": "ascii",
                        "tags": ["-n"]
                      }
                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device connect-serial"
                    }
                ]
            },
            {
                "command": "Init",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device is-connected"
                    }
                ]
            },
            {
                "command": "ServiceAccess",
                "family": "HacsProto",
                "inParams": [
                      {
                        "name": "keyString",
                        "type": "ascii",
                        "tags": ["-d"]
                      }
                ],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--gen access-level-req"
                    }
                ]
            },
            {
                "command": "GetSwVersion",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--sw_ver get"
                    }
                ]
            },
            {
                "command": "Disconnect",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device disconnect"
                    }
                ]
            },
            {
                "command": "IsConnected",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device is-connected"
                    }
                ]
            },
            {
                "command": "CheckStatus",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--device is-connected"
                    }
                ]
            },
            {
                "command": "GetHid",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--ss get-hid"
                    }
                ]
            },
            {
              "command": "GetUpdateResult",
              "family": "HacsProto",
              "inParams": [],
              "outParams": [
                {
                  "name": "resultString",
                  "type": "ascii",
                  "length": "0"
                }
              ],
              "protocol": [
                {
                  "key": "commandString",
                  "value": "--fw_update get-update-result"
                }
              ]
            },
            {
              "command": "GetUpdateStatus",
              "family": "HacsProto",
              "inParams": [],
              "outParams": [
                {
                  "name": "resultString",
                  "type": "ascii",
                  "length": "0"
                }
              ],
              "protocol": [
                {
                  "key": "commandString",
                  "value": "--fw_update get-update-status"
                }
              ]
            },
            {
              "command": "GetToolVersion",
              "family": "HacsProto",
              "inParams": [],
              "outParams": [
                {
                  "name": "resultString",
                  "type": "ascii",
                  "length": "0"
                }
              ],
              "protocol": [
                {
                  "key": "commandString",
                  "value": "--version"
                }
              ]
            },
            {
                "command": "GetUsbSerial",
                "family": "HacsProto",
                "inParams": [],
                "outParams": [
                      {
                        "name": "resultString",
                        "type": "ascii",
                        "length":"0"
                      }
                ],
                "protocol": [
                    {
                        "key": "commandString",
                        "value": "--gen get-usb-serial"
                    }
                ]
            },
        ],
"events": [

    {

      "family": "HacsProto",

      "name": "DeviceEvent",

      "params": [

        {

          "name": "resultString",
          "type": "ascii",

        }
      ],
      "protocol": [

        {
          "key": "eventString",
          "value": "--gen device"

        }
      ]
    },
    {
      "family": "HacsProto",
      "name": "DfuEvent",
      "params": [
        {

          "name": "resultString",
          "type": "ascii",
        }
      ],
      "protocol": [
        {
          "key": "eventString",
          "value": "--fw_update dfu-info",
        }
      ]
    },
    {
      "family": "HacsProto",
      "name": "UpdateEvent",
      "params": [
        {
          "name": "resultString",
          "type": "ascii",
        }
      ],
      "protocol": [
        {
          "key": "eventString",
          "value": "--fw_update update",
        }
      ]
    },
    {
      "family": "HacsProto",
      "name": "packageEvent",
      "params": [
        {

          "name": "resultString",
          "type": "ascii",
        }
      ],
      "protocol": [
        {
          "key": "eventString",
          "value": "--fw_update package",
        }
      ]
    },
    {
      "family": "HacsProto",
      "name": "UpdateAbortEvent",
      "params": [
        {
          "name": "resultString",
          "type": "ascii"
        }
      ],
      "protocol": [
        {
          "key": "eventString",
          "value": "--fw_update abort-dfu"
        }
      ]
    },
    ]}
""";
    }
}
