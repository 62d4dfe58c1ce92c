/*
 * Contracts for a console memory queried by log text, and for a real-time data model fed category,
 * name, unit, value and assert id.
 */
using System.Collections.Generic;
using JalveLor.TestSuite;

namespace JalveLor.Interfaces
{
    public interface IConsoleMemory
    {
        bool HasSeenLog(string logMessage);
    }

    public interface IRealTimeDataModel
    {
        void Add(string category, string name, string unit, object data, string assertId);
        void Init(Dictionary<string, IAssert> asserts);
    }

}
