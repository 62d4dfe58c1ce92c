/*
 * Statistics record preset as a manufacturing event. Each instance gets a new GUID, the local
 * machine name, the current time, a passed state and version 4, together with the caller's source
 * name.
 */
#nullable enable

using System;
using JalveLor.Statistics;

namespace JalveLor.Cpms
{
    /// <summary>
    /// Statistics data for RALRETRA tests
    /// </summary>
    public class ManufacturingEvent : Statistics.Statistics
    {
        public ManufacturingEvent(string sourceName, Version? sourceVersion = null) 
            : base (Guid.NewGuid().ToString(), null, "testsuit", null, null)
        {

            DateTime = System.DateTime.Now.ToLocalTime();
            TestStationId = Environment.MachineName;
            Passed = true;
            Type = "manufacturingEvent";
            Source = sourceName;
            // A missing version is stored as an empty string, not null.
            SourceVersion = sourceVersion?.ToString() ?? "";
           
            Version = 4;
        }
    }
}
