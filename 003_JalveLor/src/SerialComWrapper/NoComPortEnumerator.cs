/*
 * Reports that no serial ports exist: both listing methods return new empty collections and ignore
 * alwaysIncludeId, and every presence check returns false.
 */
using System.Collections.Generic;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    public class NoComPortEnumerator:IComPortEnumerator
    {
        public List<string> GetAvailableComPorts(string alwaysIncludeId = "")
        {
            return new List<string>();
        }

        public Dictionary<string, string> GetDetailedComPorts(string alwaysIncludeId = "")
        {
            return new Dictionary<string, string>();
        }

        public bool IsComPortPresent(string portName)
        {
            return false;
        }
    }
}
