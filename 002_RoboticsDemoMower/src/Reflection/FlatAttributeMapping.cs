/*
 * Walks a fixed chain of reflected properties from a mower model, reading each property from the
 * result of the previous one, either to fetch the mapped value, to count the list the chain ends
 * at, or to print the chain as text.
 */
using System.Collections;
using System.Reflection;
using System.Text;
using Robotics.DemoMower.Models;

namespace Robotics.DemoMower.Reflection;

internal record FlatAttributeMapping<T>(T Attribute, IReadOnlyCollection<PropertyInfo> PropertyMapping) where T : Attribute
{
    public object GetValue(MowerModel mowerModel, string optionalIndex = null)
    {
        object previousObject = mowerModel;
        foreach (PropertyInfo propertyInfo in PropertyMapping)
        {
            // One index serves every enumerable step, so two lists in a path both use the same
            // position.
            if (propertyInfo.PropertyType.IsGenericEnumerable())
            {
                if (optionalIndex == null)
                {
                    throw new InvalidOperationException($"Found enumerable in property path ({propertyInfo.PropertyType.Name}) but not index was set");
                }

                // Text "2" selects the third element; non-numeric text makes int.Parse throw.
                int index = int.Parse(optionalIndex);

                previousObject = ((IEnumerable)propertyInfo.GetValue(previousObject)).Cast<object>().ElementAt(index);
            }
            else
            {
                previousObject = propertyInfo.GetValue(previousObject);
            }
        }

        // Convertible values are returned converted; others as read.
        if (previousObject is IRalretraTypeConvertible ralretraTypeProvider)
        {
            return ralretraTypeProvider.ConvertToRalretraType();
        }

        return previousObject;
    }

    public int GetListCount(MowerModel mowerModel)
    {
        object previousObject = mowerModel;

        foreach (PropertyInfo propertyInfo in PropertyMapping)
        {
            // Enumerable steps are not indexed here, so the chain must end at the list itself.
            previousObject = propertyInfo.GetValue(previousObject);
        }

        if (!(previousObject is System.Collections.IEnumerable enumerable))
        {
            throw new InvalidOperationException("Expected enumerable, was " + previousObject?.GetType().Name);
        }

        // A public Count property is read directly; otherwise items are enumerated and counted.
        PropertyInfo property = enumerable.GetType().GetProperty("Count");
        if (property != null)
        {
            return (int)property.GetValue(enumerable);
        }

        return enumerable.Cast<object>().Count();
    }

    public string MappingAsString()
    {
        StringBuilder sb = new StringBuilder();
        foreach (PropertyInfo propertyInfo in PropertyMapping)
        {
            sb.Append(propertyInfo.Name);
            sb.Append(" -> ");
        }

        // Drops the trailing separator, giving "A -> B" for two properties.
        sb.Remove(sb.Length - " -> ".Length, " -> ".Length);

        return sb.ToString();
    }
}
