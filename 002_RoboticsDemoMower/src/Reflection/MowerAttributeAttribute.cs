/*
 * Marks a property with a slash-separated path made of a family, an attribute name and an optional
 * parameter name; ToString joins these parts back with slashes.
 */
namespace Robotics.DemoMower.Reflection
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MowerAttributeAttribute : Attribute
    {
        /// <summary>
        /// For "Blade/Height/Max" this sets Family "Blade", AttributeName "Height" and
        /// ParameterName "Max". Parts past the third are dropped, and a path without a slash throws
        /// IndexOutOfRangeException. Only Family can be reassigned later.
        /// </summary>
        public MowerAttributeAttribute(string singleAttributePath) 
        {
            var parts = singleAttributePath.Split('/');
            Family = parts[0];
            AttributeName = parts[1];
            if (parts.Length > 2)
            {
                ParameterName = parts[2];
            }
        }

        public string Family { get; set; }
        public string AttributeName { get; }
        public string? ParameterName { get; }

        public override string ToString()
        {
            var asString = Family + "/" + AttributeName;
            if (ParameterName != null)
            {
                return asString + "/" + ParameterName;
            }

            return asString;
        }
    }
}
