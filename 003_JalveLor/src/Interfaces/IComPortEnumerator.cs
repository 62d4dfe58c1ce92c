/*
 * Serial port discovery: plain port names, names mapped to descriptions, and a presence check by
 * name.
 */
using System.Collections.Generic;

namespace JalveLor.Interfaces
{
    public interface IComPortEnumerator
    {
        List<string> GetAvailableComPorts(string alwaysIncludeId = "");
        Dictionary<string, string> GetDetailedComPorts(string alwaysIncludeId = ""); // dict = (port/[description])
        bool IsComPortPresent(string portName);
    }
}
