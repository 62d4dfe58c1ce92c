/*
 * Marks a property with a slash-separated family and list name. Parts past the second are ignored,
 * and a path without a slash throws IndexOutOfRangeException.
 */
namespace Robotics.DemoMower.Reflection
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MowerAttributeListAttribute : Attribute
    {
        public MowerAttributeListAttribute(string singleAttributePath) 
        {
            var parts = singleAttributePath.Split('/');
            Family = parts[0];
            ListName = parts[1];
        }

        public string Family { get; set; }
        public string ListName { get; }
    }
}
