/*
 * One hub event's JSON payload text and its event time.
 */
using System;

namespace JalveLor.Robotics.Cloud.Lorvifen;

public class LorvifenRawEventArgs
{
    public string JsonData { get; init; }
    public DateTimeOffset EventTime { get; set; }
}
