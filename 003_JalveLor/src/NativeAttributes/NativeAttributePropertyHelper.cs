/*
 * Maps between plain objects and Ralretra attributes by reflection, in both directions, using the
 * paths given in NativeAttributeProperty annotations. MapAttributesToType builds an object from
 * attributes. For each List<> property it groups the attributes by index value, builds one item
 * per group recursively, and writes the group key into the item's NativeAttributeListKey property.
 * ConvertObjectToAttributes goes the other way: it takes attributes from the model, fills in
 * parameters from property values, and recurses into list items with a family/list prefix and a
 * key. Top-level properties use three-part paths (family/attribute/parameter); properties of list
 * item types use two-part paths that are read relative to that prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalveLor.Exceptions;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes;

internal static class NativeAttributePropertyHelper
{
    /// <summary>
    /// Returns a portion of the NativeAttributes filter String
    /// </summary>
    /// <exception cref="JalveLorInvalidOperationException"></exception>
    internal static string GetNativeAttributesFilter<T>() where T : class, new()
    {
        // Each annotated property contributes its first two path parts, duplicates are removed,
        // and the rest are joined by commas. For example, "Net/Wifi/Ssid" and "Net/Wifi/Key" give
        // the single entry "Net/Wifi". A one-part path makes FirstTwoPartsPath throw.
        return string.Join(",", GetAttributesForProperties<NativeAttributeProperty>(typeof(T)).Values.Select(p => p.FirstTwoPartsPath).Distinct());
    }

    /// <summary>
    /// Maps a collection of attributes to a type T, mapping properties annotated with <see cref="NativeAttributeProperty"/> with the corresponding attribute. <br/> 
    /// Nested types, and lists of complex types are also supported.
    /// </summary>
    internal static T? MapAttributesToType<T>(IEnumerable<RalretraAttribute> attributes) where T : class, new()
    {
        return MapAttributesToType(typeof(T), attributes) as T;
    }

    /// <summary>
    /// Returns the filled attributes for every non-null property whose target exists in the model.
    /// Properties whose family, attribute, list or parameter is not found are left out without
    /// error.
    /// </summary>
    internal static List<RalretraAttribute> ConvertObjectToAttributes<T>(T obj, RalretraModel ralretraModel, NativeAttributesSetMethod set = NativeAttributesSetMethod.Set, string? attributePathPrefix = null, object? listKey = null) where T : class, new()
    {
        var ralretraAttributes = new List<RalretraAttribute>();
        var propertyMapping = GetAttributesForProperties<NativeAttributeProperty>(obj.GetType());
        foreach (var (property, nativeAttributeProperty) in propertyMapping)
        {
            // Check if we're setting a list
            if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var listItemType = property.PropertyType.GenericTypeArguments.Single();
                // For a list property, Parts[0] is the family and Parts[1] is the list name. If
                // the model has no such list, the property produces nothing.
                var family = nativeAttributeProperty.Parts[0];
                var listName = nativeAttributeProperty.Parts[1];
                var attributeList = ralretraModel.LookupAttributeList(family, listName);

                if (attributeList is not null)
                {
                    // A list counts as dictionary-indexed when the range of its index type has a
                    // Dictionary.
                    var isDictionary = attributeList.IndexParam.Type.Range.Dictionary is not null;

                    var listObj = (IList?)property.GetValue(obj);
                    if (listObj is not null)
                    {
                        var listItemCount = 0;
                        foreach (var listItem in listObj)
                        {
                            // First() throws if the item type has no property marked
                            // NativeAttributeListKey.
                            var listItemProperty = GetAttributesForProperties<NativeAttributeListKey>(listItemType).First();

                            object? listItemKey = listItemProperty.Key.GetValue(listItem);
                            if (listItemKey is null && isDictionary)
                            {
                                throw new JalveLorInvalidOperationException("Items in a dictionary type must have a list key set.");
                            }

                            // For ordinary lists the key depends on the set method. Set needs a
                            // key already present on each item, and SetApply ignores the item's
                            // own key and numbers the items 0, 1, 2 in list order.
                            if (!isDictionary)
                            {
                                switch (set)
                                {
                                    case NativeAttributesSetMethod.Set:
                                        if (listItemKey is null)
                                        {
                                            throw new JalveLorInvalidOperationException("Items in a list type must have a list key set when using Set. Use SetApply or SetAdd to add new items.");
                                        }

                                        break;
                                    case NativeAttributesSetMethod.SetApply:
                                        listItemKey = listItemCount++;
                                        break;
                                    case NativeAttributesSetMethod.SetAdd:
                                        if (listItemKey is null)
                                        {
                                            // Find the last index
                                            listItemKey = listItemCount = listItemCount - 1;
                                        }
                                        break;
                                }
                            }


                            // Recurses with prefix "family/listName" and the item key, so the
                            // item's properties are read as two-part attribute/parameter paths.
                            ralretraAttributes.AddRange(ConvertObjectToAttributes(listItem, ralretraModel, set, family + "/" + listName, listItemKey));
                        }
                    }
                }
            }
            else
            {
                var propertyValue = property.GetValue(obj);
                // No need to set values that are null
                if (propertyValue is null)
                {
                    continue;
                }

                string family;
                string attributeName;
                string parameterName;
                // At top level Parts[2] must exist; a path with fewer than three parts throws
                // IndexOutOfRangeException here.
                if (attributePathPrefix == null)
                {
                    // No path prefix, we know we're at the right level immediately
                    family = nativeAttributeProperty.Parts[0];
                    attributeName = nativeAttributeProperty.Parts[1];
                    parameterName = nativeAttributeProperty.Parts[2];
                }
                else
                {
                    // We're in a list, split off the first part from attributePathPrefix
                    family = attributePathPrefix.Split("/")[0];
                    attributeName = nativeAttributeProperty.Parts[0];
                    parameterName = nativeAttributeProperty.Parts[1];
                }

                // Several properties can target parameters of the same attribute and key, so they
                // are merged into one attribute instead of producing duplicates.
                var existingAttribute = GetExistingAttributeIfAny(ralretraAttributes, family, attributeName, listKey);
                if (existingAttribute is not null)
                {
                    _ = AddValueToAttribute(existingAttribute, parameterName, propertyValue, listKey);
                }
                else
                {
                    var attribute = ralretraModel.LookupAttribute(family, attributeName);
                    if (attribute is not null)
                    {
                        // The model attribute is passed through CloneElement, and the result is
                        // what gets filled and returned.
                        var ralretraAttribute = attribute.CloneElement();
                        // A raw attribute given a byte[] value takes the bytes whole, and the
                        // parameter name is not used.
                        if (ralretraAttribute is RawRalretraAttribute rawAttribute && propertyValue is byte[] rawData)
                        {
                            rawAttribute.RawData = rawData;
                            ralretraAttributes.Add(rawAttribute);
                        }
                        else if (AddValueToAttribute(ralretraAttribute, parameterName, propertyValue, listKey))
                        {
                            ralretraAttributes.Add(ralretraAttribute);
                        }
                    }
                }
            }
        }

        return ralretraAttributes;
    }

    /// <summary>
    /// Matches on family and name; with a list key it also compares the index value's text, so a
    /// key of 3 matches ValueAsString "3".
    /// </summary>
    private static RalretraAttribute? GetExistingAttributeIfAny(IEnumerable<RalretraAttribute> attributes, string attributeFamily, string attributeName, object? listKey)
    {
        // This could be a lot faster, but trying to keep this simple for now
        return listKey is null ?
            attributes.FirstOrDefault(x => x.Family == attributeFamily && x.Name == attributeName) :
            attributes.FirstOrDefault(x => x.Family == attributeFamily && x.Name == attributeName && x.IndexParameter.ValueAsString == listKey.ToString());
    }

    /// <summary>
    /// The index parameter is set before the parameter lookup, so it is written even when this
    /// returns false. A string value for an enum parameter is turned into the value of the enum
    /// element whose Key matches, and an unknown key throws. Any other value is assigned as is.
    /// </summary>
    private static bool AddValueToAttribute(RalretraAttribute attribute, string parameterName, object value, object? listKey)
    {
        if (listKey is not null)
        {
            attribute.IndexParameter.Value = listKey;
        }

        if (attribute.Parameters.TryGetValue(parameterName, out var parameter))
        {
            if (parameter.Type.IsEnum && value is string strEnumValue)
            {
                var ralretraEnumElement = parameter.Type.EnumElements.FirstOrDefault(x => x.Key == value.ToString());
                if (ralretraEnumElement is not null)
                {
                    parameter.Value = ralretraEnumElement.Value;
                    return true;
                }
                else
                {
                    throw new JalveLorInvalidOperationException($"Could not find enum element {value} for parameter: {parameter.Name}");
                }
            }
            else
            {
                parameter.Value = value;
                return true;
            }
        }
        else
        {
            return false;
        }
    }

    private static object MapAttributesToType(Type type, IEnumerable<RalretraAttribute> attributes, string? attributePathPrefix = null)
    {
        var attributeCollection = new RalretraAttributeCollection(attributes);

        var propertyMapping = GetAttributesForProperties<NativeAttributeProperty>(type);

        // Activator.CreateInstance needs a public parameterless constructor on the type; nested
        // list item types need one too.
        var obj = Activator.CreateInstance(type)!;

        foreach (var (property, nativeAttributeProperty) in propertyMapping)
        {
            // Check if we're setting a list
            if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = Activator.CreateInstance(property.PropertyType)!;
                var addMethod = property.PropertyType.GetMethod("Add") ?? throw new JalveLorInvalidOperationException("Could not find Add-method under list-type");

                var listType = property.PropertyType.GenericTypeArguments.Single();
                var family = nativeAttributeProperty.Parts[0];
                var listName = nativeAttributeProperty.Parts[1];

                // Takes the attributes of this family that belong to the named list and groups
                // them by index. Enum indexes group by key name and others by value text, and each
                // group becomes one list item. For example, attributes with indexes 0 and 1 give
                // two items.
                var attributeLists = attributeCollection
                    .Where(a => a.Family == family && a.List?.Name == listName)
                    .GroupBy(a => a.IndexParameter.Type.IsEnum ? a.IndexParameter.EnumKeyValue : a.IndexParameter.ValueAsString);

                foreach (var attributeList in attributeLists.ToArray())
                {
                    // The prefix carries family, list name and key. An item property "Ssid/Value"
                    // with prefix "Net/Wifis/2" looks up attribute path "Net/Wifis/2/Ssid" and
                    // parameter "Value".
                    var listItem = MapAttributesToType(listType, attributeList, $"{family}/{listName}/{attributeList.Key}");
                    UpdateListKeyProperty(listType, listItem, attributeList.Key);
                    addMethod.Invoke(list, new[] { listItem });
                }

                // The list is assigned even when no matching attributes exist, so the property is
                // an empty list rather than null.
                property.SetValue(obj, list);
            }
            else
            {
                string? familyIndex;
                string familyAttributeParam;

                if (attributePathPrefix == null)
                {
                    // No path prefix, we know we're at the right level immediately
                    familyIndex = nativeAttributeProperty.FirstTwoPartsPath;
                    familyAttributeParam = nativeAttributeProperty.Parts[2];
                }
                else
                {
                    // We're in a list, and handle indexes/subcategories the "list key" level
                    familyIndex = attributePathPrefix + "/" + nativeAttributeProperty.Parts[0];
                    familyAttributeParam = nativeAttributeProperty.Parts[1];
                }

                (var attributeObj, var missingError) = attributeCollection.GetPropertyValue(familyIndex, familyAttributeParam, property.PropertyType);
                // A missing attribute or parameter, or a failed conversion, falls back to the
                // property's DefaultValueAttribute. Without one, the error message is thrown.
                if (missingError is not null)
                {
                    if (!property.TryGetDefaultValueForProperty(out var defaultValue))
                    {
                        throw new JalveLorInvalidOperationException(missingError);
                    }
                    // IF the property is an enum we cant just set the default enum value without conversion
                    var defaultPropertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // For enum properties, Enum.ToObject turns a non-null default into an enum
                    // value; ChangeType would not do this conversion.
                    attributeObj = defaultValue is not null && defaultPropertyType.IsEnum
                        ? Enum.ToObject(defaultPropertyType, defaultValue)
                        : Convert.ChangeType(defaultValue, Type.GetTypeCode(property.PropertyType));
                }

                var nullableUnderlyingPropertyType = Nullable.GetUnderlyingType(property.PropertyType);
                var propertyType = nullableUnderlyingPropertyType ?? property.PropertyType;

                // Check if it's null, if it is this will set the corresponding null-type by default
                // Otherwise we convert the object to the underlying-type of a nullable type
                attributeObj = attributeObj is null ? null : Convert.ChangeType(attributeObj, propertyType);
                property.SetValue(obj, attributeObj);
            }
        }

        return obj;
    }

    /// <summary>
    /// Writes the group key from MapAttributesToType into every property marked
    /// NativeAttributeListKey. A null key sets those properties to null.
    /// </summary>
    private static void UpdateListKeyProperty(Type listItemType, object listItem, string? keyValueAsString)
    {
        var listKeyProperties = GetAttributesForProperties<NativeAttributeListKey>(listItemType);

        foreach (var listKeyProperty in listKeyProperties.Keys) // NOTE: There should only be one or None, but it DOES support multiple list keys
        {
            var nullableUnderlyingListKeyPropType = Nullable.GetUnderlyingType(listKeyProperty.PropertyType);
            var listKeyPropType = nullableUnderlyingListKeyPropType ?? listKeyProperty.PropertyType;
            // The string key is converted to the key property's type. For enum keys the
            // key name is parsed, because ChangeType does not parse enum names.
            var keyValue = keyValueAsString is null ? null : listKeyPropType.IsEnum ? Enum.Parse(listKeyPropType, keyValueAsString) : Convert.ChangeType(keyValueAsString, listKeyPropType);

            listKeyProperty.SetValue(listItem, keyValue);
        }
    }

    /// <summary>
    /// Reports problems through the returned error string instead of throwing. A raw attribute
    /// returns its RawData whatever parameter name is asked for. A string property bound to an enum
    /// parameter receives the enum key name, not the underlying value.
    /// </summary>
    private static (object? Value, string? Error) GetPropertyValue(this RalretraAttributeCollection attributeCollection, string attributePath, string parameterName, Type propertyType)
    {
        if (!attributeCollection.TryGetAttribute(attributePath, out var attribute))
        {
            return (null, "Missing attribute \"" + attributePath + "\"");
        }

        if (attribute is RawRalretraAttribute rawAttribute)
        {
            return (rawAttribute.RawData, null);
        }

        if (!attribute.Parameters.TryGetValue(parameterName, out var argument))
        {
            return (null, $"Missing parameter \"{parameterName}\" under attribute \"{attributePath}\"");
        }

        if (!string.IsNullOrEmpty(argument.EnumKeyValue) && propertyType == typeof(string))
        {
            return (argument.EnumKeyValue, null);
        }

        if (!argument.TryCastValue(propertyType, out var value))
        {
            return (null, $"Failed to convert to property type {propertyType.Name}, for parameter \"{parameterName}\" under attribute \"{attributePath}\"");
        }

        return (value, null);
    }

    /// <summary>
    /// Returns true whenever DefaultValueAttribute is present, even if its Value is null.
    /// </summary>
    private static bool TryGetDefaultValueForProperty(this PropertyInfo propertyInfo, out object? defaultValue)
    {
        var customAttribute = propertyInfo.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>();
        if (customAttribute is null)
        {
            defaultValue = null;
            return false;
        }

        defaultValue = customAttribute.Value;
        return true;
    }
    /// <summary>
    /// Maps each public property that carries attribute T to its T instance. Properties without T
    /// are left out, so an empty dictionary means nothing is annotated.
    /// </summary>
    private static IReadOnlyDictionary<PropertyInfo, T> GetAttributesForProperties<T>(Type type) where T : Attribute
    {
        return type
            .GetProperties().Where(p => p.CustomAttributes.Any(c => c.AttributeType == typeof(T)))
            .ToDictionary(p => p, p => p.GetCustomAttribute<T>()!);
    }
}
