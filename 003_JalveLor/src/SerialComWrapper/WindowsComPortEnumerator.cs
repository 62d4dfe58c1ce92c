/*
 * Lists serial ports on Windows by crossing the port names from the serial port API with Plug and
 * Play devices found through WMI whose caption contains "COM". A port is listed only when some
 * device caption contains its name. In GetAvailableComPorts, the device id must also start with
 * the filter given at construction. An extra port name can be forced into the candidates, though
 * it still needs a matching device to appear. GetDetailedComPorts maps each port to its device
 * caption and falls back to bare port names on any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using NLog;

using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    [SupportedOSPlatform("windows")]
    public class WindowsComPortEnumerator : IComPortEnumerator
    {
        private readonly Logger _logger;
        private readonly string _deviceIdFilter;

        public WindowsComPortEnumerator(string deviceIdFilter = "")
        {
            _logger = LogManager.GetCurrentClassLogger();
            // A null filter becomes empty, and StartsWith with an empty string accepts every
            // device id.
            _deviceIdFilter = !string.IsNullOrEmpty(deviceIdFilter)
                ? deviceIdFilter
                : string.Empty;
        }

        public List<string> GetAvailableComPorts(string alwaysIncludeId = "")
        {
            List<string> availableComPorts = new List<string>();

            using (ManagementObjectSearcher searcher =
               new ManagementObjectSearcher("select * from Win32_PnPEntity WHERE Caption LIKE '%COM%'"))
            {
                // Buffered into an array so every port name can scan the same device list again.
                ManagementBaseObject[] managementObjects = searcher.Get().Cast<ManagementBaseObject>().ToArray();
                List<string> comPorts = System.IO.Ports.SerialPort.GetPortNames().ToList();
                if (alwaysIncludeId != "" && !comPorts.Any(s => string.Equals(s, alwaysIncludeId)))
                {
                    comPorts.Add(alwaysIncludeId);
                }

                foreach (string comPort in comPorts)
                {
                    foreach (ManagementBaseObject managementObject in managementObjects)
                    {
                        object caption = managementObject["Caption"];
                        object deviceId = managementObject["DeviceId"];

                        // Matching is by substring, so a port named COM1 also matches a caption
                        // containing COM10.
                        if (caption != null && caption.ToString().Contains(comPort))
                        {
                            if (deviceId != null && deviceId.ToString().StartsWith(_deviceIdFilter))
                            {
                                availableComPorts.Add($"{comPort}");
                                // Stops at the first accepted device, so one candidate adds its
                                // name only once.
                                break;
                            }
                        }
                    }
                }
                return availableComPorts;
            }
        }

        public Dictionary<string, string> GetDetailedComPorts(string alwaysIncludeId = "")
        {
            Dictionary<string, string> comPorts = new Dictionary<string, string>();
            try
            {
                using (ManagementObjectSearcher searcher =
                       new ManagementObjectSearcher("select * from Win32_PnPEntity WHERE Caption LIKE '%COM%'"))
                {
                    ManagementObjectCollection items = searcher.Get();
                    List<string> serialPorts = System.IO.Ports.SerialPort.GetPortNames().ToList();
                    if (alwaysIncludeId != "" && !serialPorts.Any(s => string.Equals(s, alwaysIncludeId)))
                    {
                        serialPorts.Add(alwaysIncludeId);
                    }

                    foreach (String portName in serialPorts)
                    {
                        foreach (ManagementBaseObject item in items.Cast<ManagementBaseObject>())
                        {
                            object caption = item["Caption"];
                            if (caption != null && caption.ToString().Contains(portName))
                            {
                                // Assigning through the indexer keeps a single entry per port
                                // name.
                                comPorts[portName] = caption.ToString();
                                break;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure, every port the serial API reports is returned with its own name
                // as the description, and the forced id is not added.
                _logger.Error(e);
                foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
                {
                    comPorts[s] = s;
                }
            }

            return comPorts;
        }

        public bool IsComPortPresent(string portName)
        {
            // Backslashes and single quotes are escaped for the WQL string literal; a null or
            // empty name gives the pattern '%%', which matches any device.
            string escapedPortName = (portName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity WHERE Caption LIKE '%" + escapedPortName + "%'"))
            {
                // True when any device caption contains the name anywhere.
                return searcher.Get().Count > 0;
            }

        }
    }
}
