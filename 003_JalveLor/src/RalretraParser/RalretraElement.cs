/*
 * Represents one request/response exchange: a family.command pair, named input and output
 * arguments, raw byte buffers, and settings such as timeout, delay and tags. The Family and
 * Command setters keep FamilyAndCommand in step, and that combined string drives equality and the
 * key in RalretraElementDictionary. Callers set inputs through the indexer and read outputs
 * through the indexer, GetParameter or TryGetParameter. Text and JSON helpers render either side.
 * CloneElement copies arguments and tags into new collections, and CloneElementCombined layers
 * request-side settings over such a clone.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using JalveLor.Exceptions;
using System.Xml.Linq;

namespace JalveLor.RalretraParser
{
  public class RalretraElement : IEnumerable
  {
    public string Description { get; set; }

    public uint LinkId { get; set; }

    public string Error { get; set; }

    public bool IsTransaction { get; set; }
    public int TransactionId { get; set; }

    private string _family = string.Empty;

    public string Family
    {
      get => _family;

      set
      {
        _family = value;

        // Rebuilt on every set. Family "A" then Command "B" gives "A.B", and before Command is set
        // it reads "A.".
        FamilyAndCommand = _family + "." + _command;
      }
    }

    private string _command = string.Empty;

    public string Command
    {
      get => _command;
      set
      {
        _command = value;
        // Same rebuild as in Family, so the order in which the two are set does not change the
        // final value.
        FamilyAndCommand = _family + "." + _command;
      }
    }

    /// <summary>
    /// Private setter; only Family and Command change it. It is the key for equality and for
    /// RalretraElementDictionary.
    /// </summary>
    public string FamilyAndCommand { get; private set; } = string.Empty;

    /// <summary>
    /// Shows parameter names with their type names, not their values.
    /// </summary>
    public string ToStringWithParams => FamilyAndCommand + "(" + this.InParametersToString() + ")";

    public string ToStringWithCompleteInParams =>
      FamilyAndCommand + "(" + this.InParametersCompleteToString() + ")";

    /// <summary>
    /// Checks only Sent, so an element counts as empty until bytes are recorded as sent.
    /// </summary>
    public virtual bool IsEmpty => this.Sent == null;

    public Dictionary<string, RalretraArgument> InParameters { get; set; } = new Dictionary<string, RalretraArgument>();

    public Dictionary<string, RalretraArgument> OutParameters { get; set; } = new Dictionary<string, RalretraArgument>();

    public virtual ResponseResult ResponseResult { get; set; }

    public bool Silent { get; set; }

    public int Delay { get; set; }

    public int Timeout { get; set; } = 300;

    public List<string> Tags { get; set; } = new List<string>();

    public byte[] Sent { get; set; }

    public byte[] Received { get; set; }

    public byte[] Payload { get; set; }

    public bool IsTunnel { get; set; }

    public byte[] InParametersAsByteArray { get; set; }

    /// <summary>
    /// CloneElement passes this dictionary instance through, so clones share it.
    /// </summary>
    public Dictionary<string, string> Protocol { get; set; } = new Dictionary<string, string>();

    public int? MinimumTimeout { get; set; }

    public IReadOnlyList<RalretraLoginLevel> LoginLevels { get; set; }

    public RalretraElementType EncodeAsType { get; set; } = RalretraElementType.Request;
    
    /// <summary>
    /// Reads go to OutParameters and return the value as dynamic. Writes go to InParameters and
    /// only update an existing argument, so an unknown key throws KeyNotFoundException from the
    /// dictionary.
    /// </summary>
    public object this[string key]
    {
      get
      {
        // An empty response gets its own message, separate from the case of a missing name.
        if (!OutParameters.Any())
        {
          throw new JalveLorException("Empty response, can not read parameter named: " + key);
        }

        if (this.OutParameters.TryGetValue(key, out var value))
        {
          return value.ValueAsDynamic;
        }

        throw new JalveLorException("Response has no parameter named: " + key);
      }

      set
      {
        this.InParameters[key].Value = value;
      }
    }

    /// <summary>
    /// Method form of the getter, with the same exceptions.
    /// </summary>
    public object At(string key)
    {
      return this[key];
    }

    public virtual RalretraElement CloneElement()
    {
      // Sent, Received, Payload and Protocol are assigned by reference, so the clone shares those
      // arrays and the dictionary. LoginLevels is copied into a new list.
      var clonedElement = new RalretraElement
      {
        Family = this.Family,
        Command = this.Command,
        Protocol = this.Protocol,
        ResponseResult = this.ResponseResult,
        OutParameters = new Dictionary<string, RalretraArgument>(),
        Silent = this.Silent,
        Delay = this.Delay,
        Sent = this.Sent,
        Received = this.Received,
        Payload = this.Payload,
        IsTunnel = this.IsTunnel,
        Error = this.Error,
        LinkId = this.LinkId,
        Description = this.Description,
        Timeout = this.Timeout,
        MinimumTimeout = this.MinimumTimeout,
        LoginLevels = this.LoginLevels?.ToList(),
        IsTransaction = this.IsTransaction,
        TransactionId = this.TransactionId,
        EncodeAsType  = this.EncodeAsType,
      };

      // We make new copies of arguments.
      foreach (var arg in OutParameters)
      {
        // Each output argument goes through CloneArgument instead of being added as the same
        // object.
        clonedElement.OutParameters.Add(arg.Key, arg.Value.CloneArgument());
      }

      clonedElement.Tags = new List<string>();

      foreach (var tag in this.Tags)
      {
        clonedElement.Tags.Add(tag);
      }

      clonedElement.InParameters = new Dictionary<string, RalretraArgument>();

      foreach (var arg in this.InParameters)
      {
       
        clonedElement.InParameters.Add(arg.Key, arg.Value.CloneArgument());
      }

      return clonedElement;
    }

    /// <summary>
    /// Compares only FamilyAndCommand, ordinally, so elements with different parameters are still
    /// equal. A plain string such as "A.B" also matches.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is RalretraElement ralretraElement)
      {
        return string.Compare(
            this.FamilyAndCommand,
            ralretraElement.FamilyAndCommand,
            StringComparison.Ordinal) == 0;
      }
      else if (obj is string)
      {
        return string.Compare(this.FamilyAndCommand, (string)obj, StringComparison.Ordinal) == 0;
      }
      else
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      return this.Family.GetHashCode() + this.Command.GetHashCode();
    }

    public bool TryGetParameter<T>(string parameterName, out T value)
    {
      // A missing key returns false without calling GetParameter.
      if (!OutParameters.ContainsKey(parameterName))
      {
        value = default;
        return false;
      }

      try
      {
        // Any exception from the conversion is turned into false with a default value.
        value = this.GetParameter<T>(parameterName);
        return true;
      }
      catch (Exception)
      {
        value = default;
        return false;
      }
    }

    public T GetParameter<T>(string parameterName)
    {
      if (OutParameters.TryGetValue(parameterName, out var value))
      {
        // Conversion to T is done by the argument's CastValue.
        return value.CastValue<T>();
      }

      throw new JalveLorException("Could not find parameter with name: " + parameterName);
    }

    /// <summary>
    /// Enumerating an element walks OutParameters, yielding KeyValuePair&lt;string,
    /// RalretraArgument&gt; items as object.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.OutParameters.GetEnumerator();
    }

    public string InParametersToString()
    {
      var paramStrings = new List<string>();

      foreach (var param in this.InParameters)
      {
        var ralretraType = this.InParameters[param.Key].Type;
        // Enum types print their own Name, and other types print the name of their simple type.
        var typeName = ralretraType.IsEnum ? ralretraType.Name : RalretraArgument.RalretraTypeToString(ralretraType.SimpleType);

        var value = param.Key + ":" + typeName;
        
        paramStrings.Add(value);
      }

      // With no input parameters, the result is an empty string.
      return string.Join(", ", paramStrings);
    }

    public string InParametersWithValueToString()
    {
      var paramStrings = new List<string>();

      foreach (var param in this.InParameters)
      {
        var value =
            param.Key + ":" + param.Value.DescriptiveValue;
        paramStrings.Add(value);
      }

      return string.Join(", ", paramStrings);
    }

    public string InParametersCompleteToString()
    {
      StringBuilder builder = new StringBuilder();
      foreach (var param in this.InParameters)
      {
        var ralretraType = this.InParameters[param.Key].Type;
        var typeName = ralretraType.IsEnum ? ralretraType.Name : RalretraArgument.RalretraTypeToString(ralretraType.SimpleType);
        var value = $"{param.Key}: {param.Value.DescriptiveValue} [{typeName}]";
        builder.Append(value);
        // The separator is appended after every entry and stripped once after the loop.
        builder.Append(", ");
      }

      // Nothing was appended, so return early; otherwise Remove would get a negative start index.
      if (builder.Length == 0)
      {
        return string.Empty;
      }

      builder.Remove(builder.Length - ", ".Length, ", ".Length);

      return builder.ToString();
    }

    public string OutParametersWithValueToString()
    {
      var paramStrings = new List<string>();
      foreach (var param in this.OutParameters)
      {
        paramStrings.Add(param.Value.DescriptiveString);
      }

      // Sorted with the default string comparer, so the output order does not follow dictionary
      // insertion order.
      paramStrings = paramStrings.OrderBy(p => p).ToList();

      string result;

      // Several lines are joined with newlines, a single one is returned as is, and none gives
      // placeholder text.
      if (paramStrings.Count > 1)
      {
        result = string.Join(Environment.NewLine, paramStrings);
      }
      else if (paramStrings.Count > 0)
      {
        result = paramStrings[0];
      }
      else
      {
        result = "<Response has no data>";
      }

      return result;
    }

    public string RequestAsText()
    {
      var stringBuilder = new StringBuilder();
      stringBuilder.AppendFormat("{0}.{1}", Family, Command);
      stringBuilder.Append("(");
      var count = this.InParameters.Count;
      var current = 0;
      foreach (var item in this.InParameters)
      {
        // Falls back to the type name when the argument has no text value.
        var value = item.Value.ValueAsText ?? RalretraArgument.RalretraTypeToString(item.Value.Type.SimpleType);
        // current is compared with count - 1 so that only the last item gets no trailing
        // separator.
        if (current < count - 1)
        {
          stringBuilder.AppendFormat("{0}:{1}, ", item.Key, value);
        }
        else
        {
          stringBuilder.AppendFormat("{0}:{1}", item.Key, value);
        }

        current++;
      }

      stringBuilder.Append(")");
      return stringBuilder.ToString();
    }

    public string LogResponseAsText()
    {
      StringBuilder stringBuilder = new StringBuilder();

      stringBuilder.Append($"==> RALRETRA: {FamilyAndCommand}({InParametersWithValueToString()}) = ");

      // With redaction on, only the keys are logged, each followed by ": *".
      if (JalveLorFeature.RedactSensitiveDataFromLogs)
      {
        foreach (var item in this.OutParameters)
        {
          stringBuilder.Append(item.Key);
          stringBuilder.Append(": *, ");
        }
      }
      else
      {
        foreach (var item in this.OutParameters)
        {
          stringBuilder.Append(item.Key);
          stringBuilder.Append(": ");
          stringBuilder.Append(item.Value.DescriptiveValue);
          stringBuilder.Append(", ");
        }
      }

      // Drops the last two characters, the trailing ", " after outputs. With no outputs it cuts "=
      // " instead, so "X.Y(a:1) = " becomes "X.Y(a:1) ".
      stringBuilder.Remove(stringBuilder.Length - 2, 2);

      return stringBuilder.ToString();
    }

    public JObject ToJSONAsResponse()
    {
      JObject parameters = ToJSON(this.OutParameters);

      // ResponseResult is written through its ToString text.
      return new JObject
      {
        { "family", Family },
        { "command", Command },
        { "parameters", parameters },
        { "responseResult", this.ResponseResult.ToString() }
      };
    }

    /// <summary>
    /// Uses InParameters and carries no response result.
    /// </summary>
    public JObject ToJSONAsRequest()
    {
      JObject parameters = ToJSON(this.InParameters);

      return new JObject
      {
        { "family", Family },
        { "command", Command },
        { "parameters", parameters }
      };
    }

    public override string ToString()
    {
      // Any result other than Ok shows only the result; Ok shows the sorted output values.
      if (this.ResponseResult != ResponseResult.Ok)
      {
        return $"{FamilyAndCommand}: {this.ResponseResult}";
      }
      else
      {
        return this.FamilyAndCommand + ": " + this.OutParametersWithValueToString();
      }
    }

    internal RalretraElement CloneElementCombined(RalretraElement request)
    {
      // Copies this element, then takes Silent, Sent and Timeout from the request. A null request
      // returns the plain clone.
      var element = this.CloneElement();
      if (request != null)
      {
        element.Silent = request.Silent;
        element.Sent = request.Sent;
        element.Timeout = request.Timeout;
      }

      return element;
    }

    internal string GetCompleteCommand()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(this.FamilyAndCommand);
      stringBuilder.Append('(');
      foreach (var (name, arg) in this.InParameters)
      {
        stringBuilder.Append(name);
        stringBuilder.Append(':');
        // Byte arrays print as hex, and every other type uses ValueAsText.
        string valueStr = arg.Type.SimpleType != RalretraSimpleType.ByteArray ?
          arg.ValueAsText :
          arg.ValueAsByteArray.ToHexString();
        stringBuilder.Append(valueStr);
        stringBuilder.Append(", ");
      }

      // Strips the trailing ", " only when something was appended, so no inputs give "X.Y()".
      if (this.InParameters.Count > 0)
      {
        stringBuilder.Remove(stringBuilder.Length - 2, 2);
      }

      stringBuilder.Append(')');
      return stringBuilder.ToString();
    }

    private static JObject ToJSON(Dictionary<string, RalretraArgument> elementParameters)
    {
      var jObject = new JObject();

      foreach (var arg in elementParameters)
      {
        // The listed integer types plus Bit and UnixTime go out as Int64 JSON numbers. UInt64 is
        // kept apart because its range exceeds Int64. Every other simple type is written as a
        // string.
        switch (arg.Value.Type.SimpleType)
        {
          case RalretraSimpleType.Bool:
            jObject.Add(arg.Key, new JValue(arg.Value.ValueAsBool));
            break;
          case RalretraSimpleType.UInt8:
          case RalretraSimpleType.UInt16:
          case RalretraSimpleType.UInt32:
          case RalretraSimpleType.Int8:
          case RalretraSimpleType.Int16:
          case RalretraSimpleType.Int32:
          case RalretraSimpleType.Int64:
          case RalretraSimpleType.Bit:
          case RalretraSimpleType.UnixTime:
            jObject.Add(arg.Key, new JValue(arg.Value.ValueAsInt64));
            break;
          case RalretraSimpleType.UInt64:
            jObject.Add(arg.Key, new JValue(arg.Value.ValueAsUInt64));
            break;
          default:
            jObject.Add(arg.Key, new JValue(arg.Value.ValueAsString));
            break;
        }
      }

      return jObject;
    }
  }

  internal class RalretraElementDictionary : RalretraModelItemDictionary<RalretraElement>
  {
    /// <summary>
    /// Keys elements by FamilyAndCommand, the same string Equals compares.
    /// </summary>
    protected override string GetKey(RalretraElement item)
    {
      return item.FamilyAndCommand;
    }
  }
}
