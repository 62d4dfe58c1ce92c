/*
 * Turns a parsed model's attributes and actions into a compiled model grouped by family. Each
 * attribute's Get and Set strings are resolved to model elements by FamilyAndCommand. The
 * parameters are merged from those elements' in- and out-parameter maps, and the attribute is
 * classified to derive an optional group-by key. Native-only, login-level, tag and blacklist
 * filters run before anything is added, and a set-level denial makes the attribute's parameters
 * read-only instead of dropping it. Actions follow unless native-only is requested, and the tags
 * of every kept item are gathered onto the result. A parameter's type name, description and simple
 * type come from walking the model's TypesDictionary until a simple type is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public static class RalretraAttributeCompiler
    {
        /// <summary>
        /// Compiles every attribute of the model. This overload passes no blacklist, so
        /// tagsBlackList stays null.
        /// </summary>
        public static CompiledAttributesModel CompileAttributesModel(
            RalretraModel ralretraModel,
            List<string> filterTags = null,
            bool nativeAttributesOnly = false,
            List<string> loginLevelsFilter =
                null)
        {
            return CompileAttributesModel(
                ralretraModel.Attributes.ToList(),
                ralretraModel,
                filterTags,
                nativeAttributesOnly,
                loginLevelsFilter);
        }


        /// <summary>
        /// The filters run in this order: native-only, login levels, include tags, then blacklist.
        /// Only an attribute that passes all of them contributes tags and is placed in a group.
        /// Groups are created on demand, in the order families are first seen.
        /// </summary>
        public static CompiledAttributesModel CompileAttributesModel(
            IReadOnlyCollection<RalretraAttribute> ralretraAttributes,
            RalretraModel ralretraModel,
            List<string> filterTags = null,
            bool nativeAttributesOnly = false,
            List<string> loginLevelsFilter = null,
            List<string> tagsBlackList = null)
        {
            var result = new CompiledAttributesModel();

            // Used as a set, since only the keys reach result.Tags, so a tag shared by many items
            // appears once.
            var tags = new Dictionary<string, bool>();

            foreach (var attribute in ralretraAttributes)
            {
                // Native-only mode keeps only attributes whose protocol is valid, and the check at
                // the end of this method also skips all actions.
                if (nativeAttributesOnly && !attribute.Protocol.IsValid)
                {
                    continue;
                }

                // The attribute's own family is passed along, and it decides whether commands are
                // stored short or fully qualified (see GetCompiledCommand).
                var (compiledAttribute, groupBy) = CompileRalretraAttribute(ralretraModel, attribute, attribute.Family);

                // A list with a param index replaces whatever group-by BuildCompiledAttribute
                // derived. List-backed attributes therefore bucket under the list's name and
                // description.
                if (attribute.List != null && attribute.ParamIndex != null)
                {
                    groupBy = new CompiledGroupByProperty()
                    {
                        Name = attribute.List.Name,
                        Description = attribute.List.Description
                    };
                }

                // The first flag comes from the Get command and decides whether the attribute is
                // kept at all. The second comes from the Set command and only decides whether its
                // parameters stay editable.
                var (isAllowedForAllLoginLevels, isAllowedForSet) = FilterOnLoginLevels(attribute, ralretraModel, loginLevelsFilter);

                if (!isAllowedForAllLoginLevels)
                    continue;

                if (!isAllowedForSet)
                {
                    // This forces read-only even on parameters that came from the setter's
                    // in-parameters.
                    compiledAttribute.Parameters.ForEach(x => x.IsReadonly = true);
                }

                if (filterTags != null)
                {
                    // The include filter keeps an attribute carrying at least one listed tag. For
                    // example, with filter [a, b], tags [b, c] are kept and tags [c] are skipped.
                    // An empty filter list skips every attribute, because All over nothing is
                    // true.
                    var shouldSkipAttribute = filterTags.All(t => !compiledAttribute.Tags.Contains(t));
                    if (shouldSkipAttribute)
                    {
                        continue;
                    }
                }

                if (tagsBlackList != null)
                {
                    // One blacklisted tag is enough to drop the attribute, even if it matched the
                    // include filter.
                    if (compiledAttribute.Tags.Any(tagsBlackList.Contains))
                    {
                        continue;
                    }
                }

                // Tags are recorded only after every filter has passed, so result.Tags reflects
                // kept items only.
                foreach (var tag in compiledAttribute.Tags)
                {
                    tags[tag] = true;
                }

                var group = result.Groups.FirstOrDefault(g => g.Family == attribute.Family);

                if (group == null)
                {
                    group = new CompiledAttributeGroup() { Family = attribute.Family };
                    result.Groups.Add(group);
                }

                // With no group-by key the attribute goes into the plain list; otherwise it goes
                // into a bucket under GroupedAttributes.
                if (groupBy == null)
                {
                    group.Attributes.Add(compiledAttribute);
                }
                else
                {
                    // Buckets match on both name and description. Two keys with the same name but
                    // different descriptions therefore form separate buckets.
                    var serializedGroup = group.GroupedAttributes.FirstOrDefault(g =>
                        g.GroupBy.Name == groupBy.Name && g.GroupBy.Description == groupBy.Description);

                    if (serializedGroup == null)
                    {
                        serializedGroup = new GroupedCompiledAttribute()
                        {
                            GroupBy = groupBy
                        };
                        group.GroupedAttributes.Add(serializedGroup);
                    }

                    serializedGroup.Attributes.Add(compiledAttribute);
                }
            }

            if (!nativeAttributesOnly)
            {
                // Actions check only their Set command's login levels, and a denied action is
                // dropped rather than made read-only. Actions get no blacklist check.
                foreach (var action in ralretraModel.Actions)
                {
                    if (!FilterOnLoginLevels(action, ralretraModel, loginLevelsFilter))
                        continue;

                    var compiledAction = CompileRalretraAction(ralretraModel, action, action.Family);

                    if (filterTags != null)
                    {
                        var shouldSkipAction = filterTags.All(t => !compiledAction.Tags.Contains(t));
                        if (shouldSkipAction)
                        {
                            continue;
                        }
                    }

                    foreach (var tag in compiledAction.Tags)
                    {
                        tags[tag] = true;
                    }

                    var group = result.Groups.FirstOrDefault(g => g.Family == action.Family);

                    if (group == null)
                    {
                        group = new CompiledAttributeGroup() { Family = action.Family };
                        result.Groups.Add(group);
                    }

                    // Actions always go into the flat Actions list, because their group-by result
                    // is discarded when they are compiled.
                    group.Actions.Add(compiledAction);
                }
            }

            result.Tags = tags.Keys.ToList();

            return result;
        }

        /// <summary>
        /// Get and Set are resolved to the first element with a matching FamilyAndCommand. A null
        /// or unmatched string yields a null getter or setter. attribute.Params limits which
        /// parameters are compiled, and Protocol feeds the raw-only check.
        /// </summary>
        public static (CompiledAttribute, CompiledGroupByProperty) CompileRalretraAttribute(RalretraModel ralretraModel,
            RalretraAttribute attribute, string family)
        {
            var getter = attribute.Get != null
                ? ralretraModel.Elements.FirstOrDefault(el => el.FamilyAndCommand == attribute.Get)
                : null;

            var setter = attribute.Set != null
                ? ralretraModel.Elements.FirstOrDefault(el => el.FamilyAndCommand == attribute.Set)
                : null;

            return BuildCompiledAttribute(
                ralretraModel,
                getter,
                setter,
                family,
                attribute.Name,
                attribute.Description,
                attribute.ParamIndex,
                parameterFilter: attribute.Params,
                protocol: attribute.Protocol);
        }

        /// <summary>
        /// Only the Set command is checked, because compiled actions have no getter.
        /// </summary>
        private static bool FilterOnLoginLevels(
            RalretraAction action,
            RalretraModel ralretraModel,
            ICollection<string> loginLevelsFilter)
        {
            return FamilyAndCommandAllowed(action.Set, ralretraModel, loginLevelsFilter);
        }

        /// <summary>
        /// The two permissions are computed independently. An attribute without a Set string counts
        /// as set-allowed, so its read-only state then comes from the setter check in
        /// ConvertParameterList.
        /// </summary>
        private static (bool, bool) FilterOnLoginLevels(
            RalretraAttribute attribute,
            RalretraModel ralretraModel,
            ICollection<string> loginLevelsFilter)
        {
            var allowedForGet = FamilyAndCommandAllowed(attribute.Get, ralretraModel, loginLevelsFilter);
            var allowedForSet = FamilyAndCommandAllowed(attribute.Set, ralretraModel, loginLevelsFilter);
            return (allowedForGet, allowedForSet);
        }

        /// <summary>
        /// A command is allowed when there is no filter, when the string is null or matches no
        /// element, when the element has no login levels, or when any level's Name is in the
        /// filter. For example, levels [admin, user] with filter [user] gives true, and with filter
        /// [guest] gives false. A non-null but empty filter therefore denies only elements whose
        /// levels list is non-null.
        /// </summary>
        private static bool FamilyAndCommandAllowed(
            string familyAndCommand,
            RalretraModel ralretraModel,
            ICollection<string> loginLevelsFilter)
        {
            if (loginLevelsFilter == null)
            {
                return true; //No login levels specified results in no filtering
            }

            var ralretraElement = familyAndCommand != null
                ? ralretraModel.Elements.FirstOrDefault(el => el.FamilyAndCommand == familyAndCommand)
                : null;

            // The null-conditional makes a missing element behave like one without login levels,
            // which means allowed.
            return ralretraElement?.LoginLevels == null || ralretraElement.LoginLevels.Any(x => loginLevelsFilter.Contains(x.Name));
        }

        /// <summary>
        /// The Set element becomes the setter and there is no getter, so every parameter comes from
        /// the setter's in-parameters with no parameter filter. isAction makes the type Action and
        /// the group-by null.
        /// </summary>
        private static CompiledAttribute CompileRalretraAction(RalretraModel ralretraModel, RalretraAction action, string family)
        {
            var element = ralretraModel.Elements.FirstOrDefault(el => el.FamilyAndCommand == action.Set);

            (CompiledAttribute attribute, CompiledGroupByProperty _) =
                BuildCompiledAttribute(
                    ralretraModel,
                    null,
                    element,
                    family,
                    action.Name,
                    action.Description,
                    action.ParamIndex,
                    isAction: true);

            return attribute;
        }


        private static (CompiledAttribute, CompiledGroupByProperty) BuildCompiledAttribute(
            RalretraModel ralretraModel,
            RalretraElement getter,
            RalretraElement setter,
            string family,
            string name,
            string description,
            string paramIndex,
            bool isAction = false,
            IList<string> parameterFilter = null,
            RalretraAttributeProtocol protocol = null)
        {
            // Tags are collected from the getter and then the setter. Distinct removes duplicates
            // while keeping first-seen order.
            var tags = new List<string>();

            if (getter != null)
            {
                tags.AddRange(getter.Tags);
            }

            if (setter != null)
            {
                tags.AddRange(setter.Tags);
            }

            tags = tags.Distinct().ToList();

            // These are the dictionary-ranged types whose dictionary Get command starts with the
            // family string. This is a plain prefix comparison, so family "Ab" also matches Get
            // commands beginning with "Abc".
            var dictionaryTypes = ralretraModel.Types.Where(d =>
                d.Range.Type == "dictionary" &&
                d.Range.Dictionary.Get.StartsWith(family)).ToArray();

            // The parameters are built first because the classification below inspects them.
            var compiledParameters = ConvertParameterList(getter, setter, ralretraModel, dictionaryTypes, paramIndex,
                parameterFilter);

            var compiledAttribute = new CompiledAttribute()
            {
                Description = description,
                Name = name,
                Tags = tags,
                GetCommand = GetCompiledCommand(family, getter),
                SetCommand = GetCompiledCommand(family, setter),
                Parameters = compiledParameters
            };

            // The classification order is action, raw, indexed dictionary, iterator, index, then
            // default, and the first match wins. An action is never raw even if a protocol were
            // given.
            if (isAction)
            {
                compiledAttribute.AttributeType = CompiledAttributeType.Action;
                return (compiledAttribute, null);
            }

            if (protocol is { RawOnly: true })
            {
                compiledAttribute.AttributeType = CompiledAttributeType.Raw;
                return (compiledAttribute, null);
            }

            // Only the first parameter that carries a dictionary is examined. If that parameter is
            // not the index, the attribute falls through to the later checks.
            var dictionaryParameter =
                compiledAttribute.Parameters.FirstOrDefault(p => p.Dictionary != null);

            if (dictionaryParameter is { IsIndex: true })
            {
                compiledAttribute.AttributeType = CompiledAttributeType.Dictionary;
                return (compiledAttribute, GetGroupByProperty(dictionaryParameter));
            }

            // Dictionary parameters also carry an Iterator (see GetCompiledParameter), so they are
            // excluded here to keep them from being classed as Iterator.
            var iteratorParameter =
                compiledAttribute.Parameters.FirstOrDefault(p => p.Iterator != null && p.Dictionary == null);

            if (iteratorParameter != null)
            {
                compiledAttribute.AttributeType = CompiledAttributeType.Iterator;
                return (compiledAttribute, GetGroupByProperty(iteratorParameter));
            }

            var indexParameter =
                compiledAttribute.Parameters.FirstOrDefault(p => p.IsIndex);

            // GetGroupByProperty returns null for a simple-type parameter, so an Indexed attribute
            // can still end up ungrouped.
            if (indexParameter != null)
            {
                compiledAttribute.AttributeType = CompiledAttributeType.Indexed;
                return (compiledAttribute, GetGroupByProperty(indexParameter));
            }

            compiledAttribute.AttributeType = CompiledAttributeType.Default;
            return (compiledAttribute, null);
        }

        /// <summary>
        /// Returns the element's short Command when the element belongs to the attribute's family,
        /// otherwise its full FamilyAndCommand. For example, family "X" with an element in family
        /// "X" gives Command, and an element from family "Y" gives its FamilyAndCommand.
        /// </summary>
        private static CompiledCommand GetCompiledCommand(string attributeFamily, RalretraElement ralretraElement)
        {
            if (ralretraElement == null)
                return null;

            return attributeFamily == ralretraElement.Family ? ralretraElement.Command : ralretraElement.FamilyAndCommand;
        }

        /// <summary>
        /// The group key is the compiled type's name and description. Only complex parameters carry
        /// a compiled type, so simple ones yield null.
        /// </summary>
        private static CompiledGroupByProperty GetGroupByProperty(
            CompiledAttributeCommand.Parameter indexedParameter)
        {
            if (indexedParameter is CompiledAttributeCommand.ComplexTypeParameter complexParameter)
            {
                return new CompiledGroupByProperty()
                {
                    Description = complexParameter.CompiledType.Description,
                    Name = complexParameter.CompiledType.Name
                };
            }

            return null;
        }


        /// <summary>
        /// Parameters are gathered in this order: getter in-parameters, then getter out-parameters
        /// not yet added, then setter in-parameters not yet added. The first occurrence of a name
        /// wins, so a name shared with the setter keeps the getter's argument and type. A parameter
        /// is writable only when the setter has an in-parameter with the same name.
        /// </summary>
        private static List<CompiledAttributeCommand.Parameter> ConvertParameterList(
            RalretraElement getter, RalretraElement setter, RalretraModel ralretraModel, ICollection<RalretraTypeElement> dictionaryTypes,
            string paramIndex, IList<string> parameterFilterInput = null)
        {
            // The filter is copied so that appending paramIndex leaves the caller's Params list
            // untouched.
            List<string> parameterFilter =
                parameterFilterInput != null ? parameterFilterInput.ToList() : null;

            // always include the paramIndex
            if (parameterFilter != null && paramIndex != null)
            {
                parameterFilter.Add(paramIndex);
            }

            var result = new List<CompiledAttributeCommand.Parameter>();

            // With no setter, an empty map makes every getter parameter read-only.
            var setterInParameters =
                setter != null ? setter.InParameters : new Dictionary<string, RalretraArgument>();

            if (getter != null)
            {
                foreach (var parameterName in getter.InParameters.Keys)
                {
                    if (parameterFilter != null && !parameterFilter.Contains(parameterName))
                        continue;

                    var ralretraArgument = getter.InParameters[parameterName];
                    // The parameter is read-only unless the setter also takes it as input.
                    var isReadonly = setterInParameters.All(p => p.Key != parameterName);

                    var type = ralretraArgument.Type;
                    // The argument's type is swapped for the family's dictionary type whose Type
                    // equals the argument type's Name. Single throws if more than one such type
                    // matches.
                    if (dictionaryTypes.Any(t => t.Type == type.Name))
                    {
                        type = dictionaryTypes.Single(t => t.Type == type.Name);
                    }

                    var compiledParameter =
                        GetCompiledParameter(parameterName, paramIndex, ralretraArgument, type, isReadonly, ralretraModel);

                    result.Add(compiledParameter);
                }

                foreach (var parameterName in getter.OutParameters.Keys)
                {
                    if (parameterFilter != null && !parameterFilter.Contains(parameterName))
                        continue;

                    // An out-parameter that is also an in-parameter is skipped, so the
                    // in-parameter's entry stands.
                    if (result.All(p => p.Name != parameterName))
                    {
                        var ralretraArgument = getter.OutParameters[parameterName];
                        var isReadonly = setterInParameters.All(p => p.Key != parameterName);

                        var type = ralretraArgument.Type;
                        if (dictionaryTypes.Any(t => t.Type == type.Name))
                        {
                            type = dictionaryTypes.Single(t => t.Type == type.Name);
                        }

                        var compiledParameter =
                            GetCompiledParameter(parameterName, paramIndex, ralretraArgument, type, isReadonly, ralretraModel);

                        result.Add(compiledParameter);
                    }
                }
            }

            foreach (var parameterName in setterInParameters.Keys)
            {
                if (parameterFilter != null && !parameterFilter.Contains(parameterName))
                    continue;

                if (result.All(p => p.Name != parameterName))
                {
                    var ralretraArgument = setterInParameters[parameterName];
                    // This is always false, because the name is a key of setterInParameters.
                    // Setter-only parameters are therefore writable unless they are the index or
                    // are forced read-only by the caller.
                    var isReadonly = setterInParameters.All(p => p.Key != parameterName);

                    var type = ralretraArgument.Type;
                    if (dictionaryTypes.Any(t => t.Type == type.Name))
                    {
                        type = dictionaryTypes.Single(t => t.Type == type.Name);
                    }

                    var compiledParameter =
                        GetCompiledParameter(parameterName, paramIndex, ralretraArgument, type, isReadonly, ralretraModel);

                    result.Add(compiledParameter);
                }
            }

            return result;
        }

        /// <summary>
        /// The branches are tried in order: enum, sizeQuery index, assigned range, dictionary
        /// range, named non-index type, and finally a simple parameter. Each branch reads the
        /// passed-in type. Name, description and simple type come from the chain walk, except in
        /// the named non-index branch, which uses the type's own name and description.
        /// </summary>
        private static CompiledAttributeCommand.Parameter GetCompiledParameter(string parameterName,
            string paramIndex,
            RalretraArgument ralretraArgument,
            RalretraTypeElement type,
            bool isReadonly,
            RalretraModel ralretraModel)
        {
            var isIndex = false;
            // The index parameter is always read-only, whatever the setter offers.
            if (paramIndex == parameterName)
            {
                isIndex = true;
                isReadonly = true;
            }

            var typeName = type.Name;
            var typeDescription = type.Description;
            var typeSimpleType = type.SimpleType;

            var ralretraTypeElement = type;

            // The loop follows Type references through TypesDictionary while the current element
            // has no simple type, and stops when a key is missing. For example, A (Type "B") leads
            // to B, and typeName becomes B's name. If B.Type parses case-insensitively as a
            // RalretraSimpleType name, that becomes the simple type, and the next lookup of B.Type
            // decides whether the walk continues.
            while (ralretraTypeElement.SimpleType == RalretraSimpleType.NotFound)
            {
                if (!ralretraModel.TypesDictionary.TryGetValue(ralretraTypeElement.Type, out ralretraTypeElement))
                    break;

                typeName = ralretraTypeElement.Name;

                // An empty description deeper in the chain keeps the nearer non-empty one.
                if (!string.IsNullOrEmpty(ralretraTypeElement.Description))
                {
                    typeDescription = ralretraTypeElement.Description;
                }

                if (ralretraTypeElement.SimpleType != RalretraSimpleType.NotFound)
                {
                    typeSimpleType = ralretraTypeElement.SimpleType;
                }
                else if (Enum.TryParse(ralretraTypeElement.Type, true, out RalretraSimpleType parsedSimpleType))
                {
                    typeSimpleType = parsedSimpleType;
                }
            }

            // An enum value with an empty description shows its key instead.
            if (type.IsEnum)
            {
                return new CompiledAttributeCommand.ComplexTypeParameter()
                {
                    Name = parameterName,
                    IsReadonly = isReadonly,
                    IsIndex = isIndex,
                    CompiledType = new CompiledAttributeCommand.CompiledType()
                    {
                        Description = typeDescription,
                        Name = typeName,
                        Type = typeSimpleType,
                        PostFix = type.Postfix,
                        EnumValues = type.EnumElements.Select(el => new CompiledAttributeCommand.CompiledTypeEnum()
                        {
                            Description = string.IsNullOrEmpty(el.Description) ? el.Key : el.Description,
                            Key = el.Key,
                            Value = el.Value
                        }).ToList()
                    }
                };
            }

            // A sizeQuery range applies only to the index parameter, which becomes read-only. The
            // iterator takes the range's Get and its first param.
            if (type.Range is { Type: "sizeQuery" } && isIndex)
            {
                return new CompiledAttributeCommand.ComplexTypeParameter()
                {
                    Name = parameterName,
                    IsReadonly = true,
                    IsIndex = true,
                    CompiledType = new CompiledAttributeCommand.CompiledType()
                    {
                        Description = typeDescription,
                        Name = typeName,
                        Type = typeSimpleType,
                        PostFix = type.Postfix
                    },
                    Iterator = new CompiledAttributeCommand.CompiledIterator()
                    {
                        Get = type.Range.Get,
                        Name = type.Range.Params.First()
                    }
                };
            }

            // The range's Start and Stop are copied as Start and End.
            if (type.Range is { IsAssigned: true })
            {
                return new CompiledAttributeCommand.ComplexTypeParameter()
                {
                    Name = parameterName,
                    IsReadonly = isReadonly,
                    IsIndex = isIndex,
                    CompiledType = new CompiledAttributeCommand.CompiledType()
                    {
                        Description = typeDescription,
                        Name = typeName,
                        Type = typeSimpleType,
                        PostFix = type.Postfix,
                        Range = new CompiledAttributeCommand.CompiledRange()
                        {
                            Start = type.Range.Start,
                            End = type.Range.Stop
                        }
                    },
                };
            }

            // The model must contain an element whose FamilyAndCommand equals dict.Get, and its
            // out-parameters must include the dict.Key and dict.Value names. Otherwise First
            // throws InvalidOperationException. GetParameter is that element's first in-parameter,
            // and the iterator comes from Range.Length.
            if (type.Range?.Dictionary != null)
            {
                var dict = type.Range.Dictionary;
                var getElement = ralretraModel.Elements.First(el => el.FamilyAndCommand == dict.Get);
                var keyResult = getElement.OutParameters.First(param => param.Key == dict.Key);
                var valueResult = getElement.OutParameters.First(param => param.Key == dict.Value);

                return new CompiledAttributeCommand.ComplexTypeParameter()
                {
                    Name = parameterName,
                    IsReadonly = isReadonly,
                    IsIndex = isIndex,
                    CompiledType = new CompiledAttributeCommand.CompiledType()
                    {
                        Description = typeDescription,
                        Name = typeName,
                        Type = typeSimpleType,
                        PostFix = type.Postfix
                    },
                    Dictionary = new CompiledAttributeCommand.CompiledDictionaryProperty()
                    {
                        Get = dict.Get,
                        GetParameter = getElement.InParameters.First().Key,
                        Key = CompiledAttributeCommand.SimpleType.FromArgument(keyResult.Value),
                        Value = CompiledAttributeCommand.SimpleType.FromArgument(valueResult.Value)
                    },
                    Iterator = new CompiledAttributeCommand.CompiledIterator()
                    {
                        Get = type.Range.Length.Get,
                        Name = type.Range.Length.Params.First()
                    }
                };
            }

            // A non-index parameter with a named type becomes complex. An index parameter with a
            // plain type falls through to the simple case.
            if (!isIndex && !string.IsNullOrEmpty(type.Name))
            {
                return new CompiledAttributeCommand.ComplexTypeParameter()
                {
                    Name = parameterName,
                    IsReadonly = isReadonly,
                    IsIndex = false,
                    CompiledType = new CompiledAttributeCommand.CompiledType()
                    {
                        Description = type.Description,
                        Name = type.Name,
                        Type = typeSimpleType,
                        PostFix = type.Postfix
                    }
                };
            }

            var simpleTypeParam = new CompiledAttributeCommand.SimpleTypeParameter()
            {
                Name = parameterName,
                Type = typeSimpleType,
                IsReadonly = isReadonly,
                IsIndex = isIndex,
            };

            // Length is copied only when it is non-zero, so zero leaves the SimpleTypeParameter's
            // default.
            if (ralretraArgument.Length != 0)
            {
                simpleTypeParam.Length = ralretraArgument.Length;
            }

            return simpleTypeParam;
        }
    }
}
