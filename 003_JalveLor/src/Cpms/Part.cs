/*
 * A part as it appears in JSON: a list of tags plus two string dictionaries, fingerprint for
 * identity and state for attributes. The typed properties are views over those dictionaries and
 * are ignored by the serializer, so only the dictionaries round-trip. Setting a view to null or
 * whitespace deletes its key rather than storing an empty value. The IprId and HID getters delete
 * a stored value they cannot parse, so reading them can change what is serialized later.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Cpms;

public class Part
{
    /// <summary>
    /// FFL and Revision live in State, while Serialnumber, PNC, IprId and HID live in Fingerprint;
    /// a missing key reads as null.
    /// </summary>
    [JsonIgnore]
    public string FFL
    {
        get => GetProperty(State, "ffl");
        set => SetProperty(State, "ffl", value);
    }

    [JsonIgnore]
    public string Revision
    {
        get => GetProperty(State, "rev");
        set => SetProperty(State, "rev", value);
    }

    [JsonIgnore]
    public string Serialnumber
    {
        get => GetProperty(Fingerprint, "serialnumber");
        set => SetProperty(Fingerprint, "serialnumber", value);
    }

    [JsonIgnore]
    public string PNC
    {
        get => GetProperty(Fingerprint, "pnc");
        set => SetProperty(Fingerprint, "pnc", value);
    }

    [JsonIgnore]
    public Guid IprId
    {
        // When the stored iprId is not a valid Guid, this getter removes it and reports
        // Guid.Empty.
        get
        {
            if (Fingerprint.ContainsKey("iprId"))
            {
                if (Guid.TryParse(Fingerprint["iprId"], out var id))
                    return id;

                Fingerprint.Remove("iprId");
                return Guid.Empty;
            }
            
            return Guid.Empty;
        }
        set
        {
            // Guid.Empty goes through SetProperty's null path, so an empty id deletes the key and
            // is never stored.
            if (value.ToString() == Guid.Empty.ToString())
                SetProperty(Fingerprint, "iprId", null);
            else
                SetProperty(Fingerprint, "iprId", value.ToString());
        }
    }

    [JsonIgnore]
    public HID? HID
    {
        get
        {
            if (Fingerprint.ContainsKey("hid"))
            {
                // IsHid checks the raw string against the full pattern and the checksum digit,
                // without the "HID=" stripping that Parse does, so a query-string form fails this
                // check and is deleted.
                if (Cpms.HID.IsHid(Fingerprint["hid"]))
                {
                    // Each read parses the string again and returns a new HID object.
                    return Cpms.HID.Parse(Fingerprint["hid"]); ;
                }

                Fingerprint.Remove("hid");
                return null;
            }

            return null;
        }
        // Stores HID.ToString(), which recomputes the checksum digit; assigning null removes the
        // key.
        set => SetProperty(Fingerprint, "hid", value?.ToString());
    }

    /// <summary>
    /// Null or whitespace removes the key if it is there; any other value is inserted or overwrites
    /// the old one.
    /// </summary>
    private static void SetProperty(Dictionary<string, string> target, string propertyName, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            if (target.ContainsKey(propertyName))
                target.Remove(propertyName);

            return;
        }

        if (target.ContainsKey(propertyName))
            target[propertyName] = value;
        else
            target.Add(propertyName, value);
    }

    /// <summary>
    /// A null dictionary or a missing key both give null.
    /// </summary>
    private static string GetProperty(IDictionary<string, string>? source, string propertyName)
    {
        if (source == null)
            return null;

        if (source.ContainsKey(propertyName))
        {
            return source[propertyName];
        }

        return null;
    }

    [JsonProperty("tags")] public List<string> Tags { get; private set; } = new();

    /// <summary>
    /// Dictionary uses its default case-sensitive comparer, so keys must match the lowercase names
    /// exactly; "PNC" is not found by the PNC property.
    /// </summary>
    [JsonProperty("fingerprint")] public Dictionary<string, string> Fingerprint { get; private set; } = new();

    [JsonProperty("state")] public Dictionary<string, string> State { get; private set; } = new();
}
