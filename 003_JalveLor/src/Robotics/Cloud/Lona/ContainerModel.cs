/*
 * Receives a container's JSON from LonaService through Newtonsoft deserialization; the nullable
 * times and exit code stay null when the response leaves them out.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Lona
{
    public class ContainerModel
    {
        public string Name { get; set; }

        public string State { get; set; }

        public DateTime? StartTime { get; set; }

        public int? ExitCode { get; set; }

        public DateTime? FinishTime { get; set; }

        public string DetailStatus { get; set; }

        public string TraceId { get; set; }
    }
}
