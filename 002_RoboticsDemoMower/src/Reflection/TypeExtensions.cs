/*
 * Detects generic enumerable types and reports their first generic argument as the item type.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Robotics.DemoMower.Reflection
{
    internal static class TypeExtensions
    {
        internal static bool IsGenericEnumerable(this Type type) 
        {
            return typeof(IEnumerable).IsAssignableFrom(type) && type.IsGenericType;
        }

        internal static bool TryGetEnumerableItemType(this Type type, [NotNullWhen(returnValue: true)] out Type? genericType)
        {
            if (type.IsGenericEnumerable())
            {
                // Only the first argument is taken, so a Dictionary<K,V> reports K. An array is
                // not a generic type and reports false.
                genericType = type.GetGenericArguments()[0];
                return true;
            }

            genericType = null;
            return false;
        }
    }
}
