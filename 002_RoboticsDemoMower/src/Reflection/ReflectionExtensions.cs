/*
 * Flattens a type's property tree into mappings, each pairing one attribute on a marked property
 * with the chain of properties that leads to it from the root type. The three public methods
 * differ only in which attribute they collect. The walk goes depth first through public instance
 * properties and steps through generic collections to their item type. One stack is shared, pushed
 * before and popped after each child, which is why each yielded path is copied with ToArray.
 * Results are produced lazily as the caller enumerates.
 */
using System.Reflection;

namespace Robotics.DemoMower.Reflection
{
    internal static class ReflectionExtensions
    {
        public static IEnumerable<FlatAttributeMapping<MowerCommandAttribute>> GetFlatMowerCommandAttributeMapping(this Type type)
        {
            return type.GetFlatAttributeMappingInternal<MowerCommandAttribute>();
        }

        public static IEnumerable<FlatAttributeMapping<MowerAttributeAttribute>> GetFlatAttributeMapping(this Type type)
        {
            return type.GetFlatAttributeMappingInternal<MowerAttributeAttribute>();
        }

        public static IEnumerable<FlatAttributeMapping<MowerAttributeListAttribute>> GetFlatAttributeListMapping(this Type type)
        {
            return type.GetFlatAttributeMappingInternal<MowerAttributeListAttribute>();
        }
        
        private static IEnumerable<FlatAttributeMapping<T>> GetFlatAttributeMappingInternal<T>(this Type type, Stack<PropertyInfo>? propertyPath = null) where T : Attribute
        {
            propertyPath ??= new Stack<PropertyInfo>();

            // A stack enumerates from its top, so this is the property being visited; at the root
            // the stack is empty and nothing matches.
            var property = propertyPath.FirstOrDefault();
            var codeAttributes = property?.GetCustomAttributes<T>().ToArray() ?? [];
            if (codeAttributes.Length > 0)
            {
                // The stack is reversed so the path runs root first; a marked property is not
                // searched any deeper. A property marked more than once gives a mapping each.
                foreach (var codeAttribute in codeAttributes)
                {
                    yield return new FlatAttributeMapping<T>(codeAttribute, propertyPath.Reverse().ToArray());
                }

                yield break;
            }

            // A collection adds no path step: its item type is walked under the same property, so
            // T's properties appear directly beneath a List<T> property.
            if (type.TryGetEnumerableItemType(out var itemType))
            {
                foreach (var flatAttribute in GetFlatAttributeMappingInternal<T>(itemType, propertyPath))
                {
                    yield return flatAttribute;
                }
            }
            else if (type is { IsClass: true }) 
            {
                // string is a class, and its own properties are not walked.
                if (typeof(string) == type)
                {
                    yield break;
                }

                foreach (var propertyInfo in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    propertyPath.Push(propertyInfo);
                    foreach(var flatAttribute in GetFlatAttributeMappingInternal<T>(propertyInfo.PropertyType, propertyPath))
                    {
                        yield return flatAttribute;
                    }
                    propertyPath.Pop();
                }
            }
        }
    }
}
