/*
 * Identifies a remoting end point by Id with a display Name, and converts to and from "id:name"
 * text.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration;

[JsonObject(MemberSerialization.OptIn)]
public sealed class EndPoint
{
    internal EndPoint(string id, string name)
    {
        Id = id;
        Name = name;
    }

    [JsonProperty("id")] public string Id { get; }

    [JsonProperty("name")] public string Name { get; private set; }

    public bool IsValid => !string.IsNullOrWhiteSpace(Id);

    public static EndPoint Parse(string endPoint)
    {
        // Id is the letters and digits up to the first colon and the rest is the name, so "r1:a:b"
        // gives Id "r1" and Name "a:b"; text without such a prefix throws.
        var match = Regex.Match(endPoint, "^([a-zA-Z0-9]+):(.*)$");
        if (!match.Success)
            throw new InvalidCastException("Could not convert value into an endpoint.");

        return new EndPoint(match.Groups[1].Value, match.Groups[2].Value);
    }

    public override string ToString()
    {
        return Id + ":" + Name;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Equality and hash code use Id alone, so end points that differ only in Name are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is EndPoint)) return false;
        return ((EndPoint)obj).Id == Id;
    }
}
