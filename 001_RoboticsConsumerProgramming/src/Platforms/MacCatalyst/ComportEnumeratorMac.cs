/*
 * Lists Mac serial ports by keeping only names that contain tty.usbmodem; the detailed listing and
 * the presence check both enumerate again through that same filter.
 */
using JalveLor.Interfaces;
using System.IO.Ports;

namespace Robotics.ConsumerProgramming.Platforms.MacCatalyst;

public class ComportEnumeratorMac : IComPortEnumerator
{
    public List<string> GetAvailableComPorts(string alwaysIncludeId = "")
    {
        return SerialPort.GetPortNames().Where(p => p.Contains("tty.usbmodem")).ToList();
    }

    public Dictionary<string, string> GetDetailedComPorts(string alwaysIncludeId = "")
    {
        Dictionary<string, string> ports = new Dictionary<string, string>();

        List<string> comports = GetAvailableComPorts("");
        foreach (string comport in comports)
        {
            // The description is always empty, and a repeated port name would make Add throw.
            ports.Add(comport, "");
        }

        return ports;
    }

    public bool IsComPortPresent(string portName)
    {
        List<string> comports = GetAvailableComPorts("");

        // Uses an exact string match on the filtered list, so a name without tty.usbmodem always
        // reports false.
        return comports.Contains(portName);
    }
}
