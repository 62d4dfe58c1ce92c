using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using JalveLor.Exceptions;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// This class defines the RALRETRA model as a representation of the information within a RALRETRA file.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Version: {Version}")]
    public class RalretraModel
    {
        /// <summary>
        /// Provides an instance that can be used for an empty RalretraModel.
        /// It is typically used as default value when no RalretraModel has been loaded so
        /// that no check for null is required whenever the model is used.
        /// </summary>
        public static RalretraModel Empty { get; } = new(string.Empty)
        {
            Metadata = new RalretraModelMetaData()
            {
                FileNames = Array.Empty<string>(),
                Checksum = new ModelChecksum()
                {
                    Content = string.Empty,
                    Type = string.Empty
                }
            }
        };

        /// <summary>
        /// Attributes, actions, documentations, state machines, events and attribute lists are
        /// plain lists, so every Has* check and Merge scan them linearly rather than by key.
        /// </summary>
        private readonly List<RalretraAttribute> _attributes;
        private readonly List<RalretraAction> _actions;
        private readonly List<RalretraDocumentation> _documentations;
        private readonly List<RalretraStateMachine> _stateMachines;
        private readonly List<RalretraElement> _events;
        private readonly List<RalretraAttributeList> _attributeLists;
        /// <summary>
        /// Lazily built lookup caches. Each is rebuilt only when null or empty, and Clear resets
        /// them to null so the next lookup rebuilds from the current content.
        /// </summary>
        private IReadOnlyDictionary<string, RalretraElement>? _elementsCache;
        private IReadOnlyDictionary<string, RalretraAttribute>? _attributeCache;
        private IReadOnlyDictionary<string, RalretraAttributeList>? _attributeListCache;
        private Dictionary<string, RalretraLoginLevel>? _loginLevels;

        public RalretraModel(string version)
        {
            Version = version;
            Header = new RalretraHeader();
            ElementsDictionary = new RalretraElementDictionary();
            TypesDictionary = new RalretraTypeElementDictionary();
            _attributes = [];
            _actions = [];
            _events = [];
            _stateMachines = [];
            _documentations = [];
            _attributeLists = [];
            LogStrings = new Dictionary<string, RalretraLogFormat>();
        }

        /// <summary>
        /// Occurs when the content of the RALRETRA model has changed.
        /// </summary>
        public event EventHandler<RalretraModel>? ContentChanged;

        /// <summary>
        /// Gets the RALRETRA version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the RALRETRA header.
        /// </summary>
        public RalretraHeader Header { get; }

        /// <summary>
        /// Gets the collection of elements defined by the RALRETRA model.
        /// </summary>
        public IIndexedCollection<RalretraElement> Elements => ElementsDictionary;

        /// <summary>
        /// Gets the collection of types (typedefs) defined by the RALRETRA model.
        /// </summary>
        public IIndexedCollection<RalretraTypeElement> Types => TypesDictionary;

        /// <summary>
        /// Gets the collection of attributes defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraAttribute> Attributes => _attributes;

        /// <summary>
        /// Gets the collection of actions defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraAction> Actions => _actions;

        /// <summary>
        /// Gets the collection of documentations defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraDocumentation> Documentations => _documentations;

        /// <summary>
        /// Gets the collection of state machines defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraStateMachine> StateMachines => _stateMachines;

        /// <summary>
        /// Gets the collection of events defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraElement> Events => _events;

        /// <summary>
        /// Gets the collection of attribute lists defined by the RALRETRA model.
        /// </summary>
        public ICollection<RalretraAttributeList> AttributeLists => _attributeLists;

        /// <summary>
        /// Gets the collection of log strings defined by the RALRETRA model.
        /// </summary>
        public Dictionary<string, RalretraLogFormat> LogStrings { get; }

        /// <summary>
        /// Gets or sets the RALRETRA model metadata.
        /// </summary>
        public RalretraModelMetaData? Metadata { get; set; }

        /// <summary>
        /// Gets the internal RALRETRA element dictionary.
        /// </summary>
        internal RalretraElementDictionary ElementsDictionary { get; }

        /// <summary>
        /// Gets the internal RALRETRA type element dictionary.
        /// </summary>
        internal RalretraTypeElementDictionary TypesDictionary { get; }

        /// <summary>
        /// Retargets each <see cref="RalretraAttribute"/> in the provided <paramref name="ralretraAttributes"/>
        /// to its corresponding definition within the provided <paramref name="ralretraModel"/>.
        /// </summary>
        /// <param name="ralretraAttributes"></param>
        /// <param name="ralretraModel"></param>
        /// <returns></returns>
        /// <exception cref="JalveLorInvalidOperationException"></exception>
        public static List<RalretraAttribute> RetargetAttributes(IReadOnlyList<RalretraAttribute> ralretraAttributes,
            RalretraModel ralretraModel, RetargetOptions retargetOptions = RetargetOptions.None)
        {
            // Returns fresh clones of the definitions in the target model; the input attributes
            // and the target model are never modified.
            var retargeted = new List<RalretraAttribute>();

            foreach (var attribute in ralretraAttributes)
            {
                // The path uses "/" as separator, which matches the key format of the attribute
                // cache used by LookupAttribute.
                var path = attribute.Family + "/" + attribute.Name;
                var referenceAttribute = ralretraModel.LookupAttribute(attribute.Family, attribute.Name);

                if (referenceAttribute == null)
                {
                    // With IgnoreMissingAttribute the missing attribute is dropped, so the result
                    // can be shorter than the input.
                    if (!retargetOptions.HasFlag(RetargetOptions.IgnoreMissingAttribute))
                    {
                        throw new JalveLorInvalidOperationException(
                            $"Could not find attribute {path} in RalretraModel: {ralretraModel.Version}");
                    }

                    continue;
                }

                // Clone before assigning values, otherwise the values would be written into the
                // shared definition held by the target model.
                referenceAttribute = referenceAttribute.CloneElement();

                // Raw and nested input attributes both carry their payload as raw data, so the
                // target definition must itself be raw.
                if (attribute is RawRalretraAttribute or NestedRalretraAttribute &&
                    referenceAttribute is not RawRalretraAttribute)
                {
                    throw new JalveLorInvalidOperationException(
                        $"Mismatch: input attribute {attribute.GetAttributePath()} was {attribute.GetType().Name} but reference attribute had mismatching type {referenceAttribute.GetType().Name}");
                }

                if (attribute is NestedRalretraAttribute)
                {
                    // The nested wrapper starts with no children; they are filled from the
                    // retargeted input children below.
                    referenceAttribute = new NestedRalretraAttribute((RawRalretraAttribute)referenceAttribute, []);
                }

                // Only the simple type of the index parameter is compared, not its name or range.
                if (referenceAttribute.IndexParameter.Type.SimpleType !=
                    attribute.IndexParameter.Type.SimpleType)
                {
                    throw new JalveLorInvalidOperationException(
                        $"Index parameter for input Ralretra attribute {path} does not match attribute in {ralretraModel.Version}");
                }

                referenceAttribute.IndexParameter.Value = attribute.IndexParameter.ValueAsObject;

                // The raw data is copied with ToArray, so the result does not share a buffer with
                // the input attribute.
                if (attribute is RawRalretraAttribute rawRalretraAttribute)
                {
                    ((RawRalretraAttribute)referenceAttribute).RawData = rawRalretraAttribute.RawData.ToArray();
                }
                else if (attribute is NestedRalretraAttribute nestedRalretraAttribute)
                {
                    // Children are retargeted without the caller's options, so a missing child
                    // attribute always throws, even when IgnoreMissingAttribute was passed.
                    var children = RetargetAttributes(nestedRalretraAttribute.Children, ralretraModel);
                    ((NestedRalretraAttribute)referenceAttribute).Children = children;
                }
                else
                {
                    // Only parameters present in the input are copied. Target parameters absent
                    // from the input keep their definition defaults.
                    foreach (var (paramName, inputParam) in attribute.Parameters)
                    {
                        if (!referenceAttribute.Parameters.TryGetValue(paramName, out var reference))
                        {
                            throw new JalveLorInvalidOperationException(
                                $"Attribute parameter mismatch: expected to find parameter \"{paramName}\" under attribute {path}, RalretraModel: {ralretraModel.Version}");
                        }

                        // Values are checked against the target type before assignment, so a value
                        // that no longer fits the target version fails here instead of being
                        // stored.
                        if (!reference.CanAssignValue(inputParam.ValueAsObject))
                        {
                            throw new JalveLorInvalidOperationException(
                                $"Attribute parameter mismatch: incoming value {inputParam.ValueAsObject} cannot be assigned to attribute parameter of type {reference.Type}");
                        }

                        reference.Value = inputParam.ValueAsObject;
                        referenceAttribute.Parameters[paramName] = reference;
                    }
                }

                retargeted.Add(referenceAttribute);
            }

            return retargeted;
        }

        /// <summary>
        /// Returns <c>true</c> if the provided <paramref name="model"/> is either <c>null</c> or identical with
        /// <see cref="RalretraModel.Empty"/>.
        /// </summary>
        /// <param name="model">The model to check.</param>
        /// <returns><c>true</c> if the model is <c>null</c> or empty.</returns>
        public static bool IsNullOrEmpty(RalretraModel? model)
        {
            // This is a reference comparison against the shared Empty instance, not a check for a
            // model without content.
            return model == null || model == Empty;
        }

        /// <summary>
        /// Determines if the RALRETRA model has a type with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasType(string name)
        {
            return TypesDictionary.TryGetValue(name, out _);
        }

        /// <summary>
        /// Determines if the RALRETRA model has an attribute with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasAttribute(string name)
        {
            return _attributes.FirstOrDefault(x => x.Name == name) != null;
        }

        /// <summary>
        /// Determines if the RALRETRA model has an action with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasAction(string name)
        {
            // Actions are keyed as "Family.Name", so a caller must pass the combined name and not
            // the bare action name.
            return _actions.FirstOrDefault(x =>
            {
                var keyName = x.Family + "." + x.Name;
                return name == keyName;
            }) != null;
        }

        /// <summary>
        /// Determines if the RALRETRA model has an event with the given parameters
        /// </summary>
        /// <param name="family"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        public bool HasEvent(string family, string eventId)
        {
            return _events.FirstOrDefault(x => x.Family == family && x.Command == eventId) != null;
        }

        /// <summary>
        /// Determines if the RALRETRA model has an element with the given family and command.
        /// </summary>
        /// <param name="family"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool HasElement(string family, string command)
        {
            return HasElement(family + "." + command);
        }

        /// <summary>
        /// Determines if the RALRETRA model has an element with the given name.
        /// </summary>
        /// <param name="familyAndCommand"></param>
        /// <returns></returns>
        public bool HasElement(string familyAndCommand)
        {
            return ElementsDictionary.TryGetValue(familyAndCommand, out _);
        }

        /// <summary>
        /// Determines if the RALRETRA model has a state machine with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasStateMachine(string name)
        {
            return _stateMachines.FirstOrDefault(x => x.Name == name) != null;
        }

        /// <summary>
        /// Determines if the RALRETRA model has documentation with the given name.
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public bool HasDocumentation(string family)
        {
            return _documentations.FirstOrDefault(x => x.Family == family) != null;
        }

        /// <summary>
        /// Determines if the RALRETRA model has attribute lists with the given family.
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public bool HasAttributeLists(string family)
        {
            return _attributeLists.FirstOrDefault(x => x.Family == family) != null;
        }

        /// <summary>
        /// Merges the given model.
        /// </summary>
        /// <param name="model"></param>
        public void Merge(RalretraModel? model)
        {
            // Merging a model into itself is skipped, because it would add nothing and would
            // enumerate the collections while adding to them.
            if (model == null || ReferenceEquals(this, model))
            {
                // Nothing to merge
                return;
            }

            var contentChanged = false;

            // The first definition wins: items already present are kept and incoming duplicates
            // are ignored. Added items are shared by reference with the source model, not cloned.
            foreach (var type in model.TypesDictionary)
            {
                if (!HasType(type.Name))
                {
                    TypesDictionary.Add(type);
                    contentChanged = true;
                }
            }

            // Attributes are matched by family and name, as lookups key them.
            foreach (var attribute in model._attributes)
            {
                if (!_attributes.Any(x => x.Family == attribute.Family && x.Name == attribute.Name))
                {
                    _attributes.Add(attribute);
                    contentChanged = true;
                }
            }

            foreach (var action in model._actions)
            {
                if (!HasAction(action.Family + "." + action.Name))
                {
                    _actions.Add(action);
                    contentChanged = true;
                }
            }

            foreach (var evnt in model._events)
            {
                if (!HasEvent(evnt.Family, evnt.Command))
                {
                    _events.Add(evnt);
                    contentChanged = true;
                }
            }

            // The element, attribute and attribute list caches are reset below when content
            // changed, so later lookups see the newly added items.
            foreach (var element in model.ElementsDictionary)
            {
                if (!HasElement(element.Family, element.Command))
                {
                    ElementsDictionary.Add(element);
                    contentChanged = true;
                }
            }

            foreach (var stateMachine in model._stateMachines)
            {
                if (!HasStateMachine(stateMachine.Name))
                {
                    _stateMachines.Add(stateMachine);
                    contentChanged = true;
                }
            }

            foreach (var docu in model._documentations)
            {
                if (!HasDocumentation(docu.Family))
                {
                    _documentations.Add(docu);
                    contentChanged = true;
                }
            }

            foreach (var attributeList in model._attributeLists)
            {
                if (!HasAttributeLists(attributeList.Family))
                {
                    _attributeLists.Add(attributeList);
                    contentChanged = true;
                }
            }

            // Log strings are merged without setting contentChanged, so a merge that adds only log
            // strings does not raise ContentChanged.
            foreach (var logString in model.LogStrings)
            {
                if (!LogStrings.ContainsKey(logString.Key))
                {
                    LogStrings.Add(logString.Key, logString.Value);
                }
            }

            if (contentChanged)
            {
                _elementsCache = null;
                _attributeCache = null;
                _attributeListCache = null;
                FireContentChanged();
            }
        }

        public override bool Equals(object? obj)
        {
            if (obj is not RalretraModel other)
            {
                return false;
            }

            // The choice between version and checksum comparison depends only on this model's
            // metadata, so a.Equals(b) and b.Equals(a) can give different results.
            if (string.IsNullOrWhiteSpace(Metadata?.Checksum?.Content))
            {
                return string.CompareOrdinal(Version, other.Version) == 0;
            }

            if (Metadata is null || other.Metadata is null)
            {
                return ReferenceEquals(Metadata, other.Metadata);
            }

            return
                string.CompareOrdinal(other.Metadata.Checksum.Type, Metadata.Checksum.Type) == 0 &&
                string.CompareOrdinal(other.Metadata.Checksum.Content, Metadata.Checksum.Content) == 0;
        }

        public override int GetHashCode()
        {
            // Mirrors Equals: the version is hashed when there is no checksum content, otherwise
            // the checksum content.
            if (string.IsNullOrWhiteSpace(Metadata?.Checksum?.Content))
            {
                return Version?.GetHashCode() ?? 0;
            }

            return Metadata!.Checksum.Content.GetHashCode();
        }

        /// <summary>
        /// Checks if the Input message exists in the model.
        /// </summary>
        /// <param name="message">Input message</param>
        /// <returns>The truth value to determine if the input message exists in the model</returns>
        [Obsolete("This method is deprecated. Use CanExecute in Parser instead.")]
        public bool CanExecute(string message)
        {
            // The element key is everything before the first "("; a message that starts with "("
            // or has no "(" cannot be executed.
            var bracketIdx = message.IndexOf("(", StringComparison.Ordinal);
            if (bracketIdx <= 0)
            {
                return false;
            }

            var elementKey = message[..bracketIdx];
            return ElementsDictionary.TryGetValue(elementKey, out _);
        }

        /// <summary>
        /// Clears all internal dictionaries
        /// </summary>
        public void Clear()
        {
            ElementsDictionary.Clear();
            _attributes.Clear();
            _actions.Clear();
            _documentations.Clear();
            _stateMachines.Clear();
            TypesDictionary.Clear();
            _events.Clear();
            _attributeLists.Clear();
            LogStrings.Clear();
            _loginLevels?.Clear();
            _hashElementsMap.Clear();
            _elementsCache = null;
            _attributeCache = null;
            _attributeListCache = null;
        }

        /// <summary>
        /// Extracts the values of the RALRETRA enum string using the syntax “${ENUM_TYPE: Value }”
        /// </summary>
        /// <param name="inString">The descriptor string</param>
        /// <returns>The extracted value</returns>
        public string ReplaceType(string inString)
        {
            // keyParsing is set after "${" and cleared at the matching "}"; the characters in
            // between are collected in sbParsed.
            var keyParsing = false;
            var sbParsed = new StringBuilder();
            var sbResult = new StringBuilder();
            for (var i = 0; i < inString.Length; i++)
            {
                var c = inString[i];
                var nextc = (i + 1) < inString.Length ? inString[i + 1] : '\0';
                switch (c)
                {
                    case '$':
                        if (nextc == '{')
                        {
                            i++;
                            keyParsing = true;
                        }
                        else
                        {
                            sbResult.Append(c);
                        }

                        break;
                    case '}':
                        {
                            if (!keyParsing)
                            {
                                sbResult.Append(c);
                                break;
                            }

                            keyParsing = false;

                            var parsed = sbParsed.ToString();
                            // A reference must have exactly one ":". For example "${Color:Red}"
                            // gives the parts "Color" and "Red", while "${a:b:c}" gives three
                            // parts and is dropped from the output completely.
                            var identifierParts = parsed.Split(':');
                            sbParsed.Clear();
                            if (identifierParts.Length != 2)
                            {
                                break;
                            }

                            // Type names are compared without regard to case. Anything other than
                            // an enum type is written back unchanged.
                            var foundtdef = Types.FirstOrDefault(t => t.Name.ToLower() == identifierParts[0].ToLower());
                            if (foundtdef is { IsEnum: true })
                            {
                                var foundEnum = foundtdef.EnumElements.FirstOrDefault(e => e.MatchesStringValue(identifierParts[1]));
                                if (foundEnum != null)
                                {
                                    // For example an enum entry with description "Red color" and
                                    // value 1 is written as "Red color (1)". Without a
                                    // description, the key is used instead.
                                    var desc = string.IsNullOrEmpty(foundEnum.Description) ? foundEnum.Key : foundEnum.Description;
                                    sbResult.Append(desc).Append(" (").Append(foundEnum.Value).Append(')');
                                    break;
                                }
                            }

                            // Could not match type, append back
                            sbResult.Append("${").Append(parsed).Append('}');
                            break;
                        }
                    default:
                        {
                            if (keyParsing)
                            {
                                sbParsed.Append(c);
                            }
                            else
                            {
                                sbResult.Append(c);
                            }

                            break;
                        }
                }
            }

            // A "${" that is never closed is dropped from the output together with the text that
            // follows it.
            return sbResult.ToString();
        }


        internal RalretraElement? LookupElement(string familyAndCommand)
        {
            if (_elementsCache is null || !_elementsCache.Any())
            {
                var dict = new Dictionary<string, RalretraElement>();
                foreach (var element in Elements)
                {
                    // The first element with a given FamilyAndCommand wins when keys repeat.
                    if (!dict.ContainsKey(element.FamilyAndCommand))
                    {
                        dict[element.FamilyAndCommand] = element;
                    }
                }

                _elementsCache = dict;
            }

            return _elementsCache.GetValueOrDefault(familyAndCommand);
        }

        internal RalretraAttribute? LookupAttribute(string family, string name)
        {
            if (_attributeCache is null || !_attributeCache.Any())
            {
                // ToDictionary throws when two attributes share the same Family and Name.
                _attributeCache = Attributes.ToDictionary(a => a.Family + "/" + a.Name, a => a);
            }

            return _attributeCache.GetValueOrDefault(family + "/" + name);
        }

        internal RalretraAttributeList? LookupAttributeList(string family, string name)
        {
            if (_attributeListCache is null || !_attributeListCache.Any())
            {
                _attributeListCache = AttributeLists.ToDictionary(a => a.Family + "/" + a.Name, a => a);
            }

            return _attributeListCache.GetValueOrDefault(family + "/" + name);
        }

        internal void GenerateElementHashMap()
        {
            _hashElementsMap = new Dictionary<int, RalretraElement[]>();
            // Elements are grouped by the hash of their whole protocol dictionary. The two-node
            // lookups below only hit a group when an element's protocol holds exactly those two
            // nodes, in the same enumeration order.
            var groups = ElementsDictionary.GroupBy(el => RalretraModelHasher.HashProtocolNode(el.Protocol));
            foreach (var group in groups)
            {
                _hashElementsMap.Add(group.Key, group.ToArray());
            }
        }

        private Dictionary<int, RalretraElement[]> _hashElementsMap = new();

        /// <summary>
        /// Returns the same instance for the same name, so all users of a login level share one
        /// object.
        /// </summary>
        internal RalretraLoginLevel GetOrCreateLoginLevel(string name)
        {
            _loginLevels ??= new Dictionary<string, RalretraLoginLevel>();
            if (_loginLevels.TryGetValue(name, out var ll))
            {
                // Already exists
                return ll;
            }

            ll = new RalretraLoginLevel(name);
            _loginLevels.Add(name, ll);
            return ll;
        }

        internal RalretraElement? GetElementCloneByProtocol(string protocolNode, int expectedValue)
        {
            return Elements
                .FirstOrDefault(el => el.Protocol.TryGetIntValue(protocolNode, out var value) && value == expectedValue)?
                .CloneElement();
        }

        internal RalretraElement? GetElementCloneByProtocol(string protocolNode1, int expectedValue1, string protocolNode2, int expectedValue2)
        {
            var hashedValue = RalretraModelHasher.HashProtocolNode(protocolNode1, expectedValue1, protocolNode2, expectedValue2);
            // When no group matches the hash, the lookup falls back to scanning every element. The
            // full predicate is still applied, so a hash collision cannot return a wrong element.
            ICollection<RalretraElement> elements = _hashElementsMap.TryGetValue(hashedValue, out var candidates) ? candidates : Elements;
            return elements.FirstOrDefault(el =>
                    el.Protocol.TryGetIntValue(protocolNode1, out var value1) && value1 == expectedValue1 &&
                    el.Protocol.TryGetIntValue(protocolNode2, out var value2) && value2 == expectedValue2)?
                .CloneElement();
        }


        internal RalretraAttribute? GetAttributeByProtocol(int familyId, int attributeId) =>
            Attributes.FirstOrDefault(a =>
                a.Protocol.IsValid &&
                a.Protocol.GetFamilyId() == familyId &&
                a.Protocol.GetAttributeId() == attributeId);

        internal IEnumerable<RalretraElement> GetMultipleElementsByProtocol(string protocolNode1, int expectedValue1, string protocolNode2, int expectedValue2)
        {
            // Every element is scanned: the hash groups hold only elements whose protocol has exactly
            // these two nodes, so they would miss matches with further nodes.
            return Elements.Where(el =>
                    el.Protocol.TryGetIntValue(protocolNode1, out var value1) && value1 == expectedValue1 &&
                    el.Protocol.TryGetIntValue(protocolNode2, out var value2) && value2 == expectedValue2)
                .Select(el => el.CloneElement())!;
        }

        private void FireContentChanged()
        {
            try
            {
                // Exceptions thrown by subscribers are swallowed, so a failing handler cannot
                // break Merge. It can, however, stop later handlers from running.
                ContentChanged?.Invoke(this, this);
            }
            catch (Exception)
            {
                // Do not raise for the event issuer, just swallow the exception
            }
        }
    }
}
