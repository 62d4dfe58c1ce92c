using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// An attribute of the model: a family/name pair read with the Get element and written with the
    /// Set element. Parameters are the out-parameters of the Get element, IndexParameter its first
    /// in-parameter.
    /// </summary>
    public class RalretraAttribute
    {
        public string Family { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// "Family.Command" of the element that writes the attribute.
        /// </summary>
        public string Set { get; set; }

        /// <summary>
        /// "Family.Command" of the element that reads the attribute.
        /// </summary>
        public string Get { get; set; }

        public RalretraAttributeProtocol Protocol { get; set; } = new RalretraAttributeProtocol();

        public RalretraAttributeType Type { get; set; } = new RalretraAttributeType();

        public List<string> Params { get; set; } = new List<string>();

        public string ParamIndex { get; set; } = string.Empty;

        /// <summary>
        /// The list the attribute is part of, null when it is none.
        /// </summary>
        public RalretraAttributeList List { get; set; }

        public HashSet<string> Tags { get; set; } = new HashSet<string>();

        /// <summary>
        /// Without an index the argument has no value.
        /// </summary>
        public RalretraArgument IndexParameter { get; set; } = new RalretraArgument();

        public Dictionary<string, RalretraArgument> Parameters { get; set; } = new Dictionary<string, RalretraArgument>();

        /// <summary>
        /// Unknown text gives Undefined.
        /// </summary>
        public static RalretraAttributeKind StringToAttributeKind(string kind)
        {
            return Enum.TryParse(kind, true, out RalretraAttributeKind result) && Enum.IsDefined(result) ? result : RalretraAttributeKind.Undefined;
        }

        public string GetAttributePath()
        {
            return Family + "/" + Name;
        }

        /// <summary>
        /// Index, parameters, list, params and tags are copied, so values set on the clone leave the
        /// model's attribute untouched; protocol and type are shared.
        /// </summary>
        public virtual RalretraAttribute CloneElement()
        {
            return CopyTo(new RalretraAttribute());
        }

        public override string ToString()
        {
            return GetAttributePath();
        }

        protected T CopyTo<T>(T clone) where T : RalretraAttribute
        {
            clone.Family = Family;
            clone.Name = Name;
            clone.Description = Description;
            clone.Set = Set;
            clone.Get = Get;
            clone.Protocol = Protocol;
            clone.Type = Type;
            clone.Params = Params?.ToList();
            clone.ParamIndex = ParamIndex;
            clone.List = List?.Clone();
            clone.Tags = new HashSet<string>(Tags ?? new HashSet<string>());
            clone.IndexParameter = IndexParameter?.CloneArgument();
            clone.Parameters = Parameters.ToDictionary(p => p.Key, p => p.Value.CloneArgument());
            return clone;
        }
    }
}
