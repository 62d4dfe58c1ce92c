/*
 * Attributes parsed from one hub event, together with that event's time.
 */
using System;
using System.Collections.Generic;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lorvifen;

public class LorvifenAttributeEventArgs
{
    public IReadOnlyCollection<RalretraAttribute> Attributes { get; init; }
    public DateTimeOffset EventTime { get; set; }
}
