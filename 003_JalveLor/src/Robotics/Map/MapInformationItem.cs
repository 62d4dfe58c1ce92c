/*
 * Plain name and value pair of strings, both settable, for map information.
 */
namespace JalveLor.Robotics.Map
{
    public class MapInformationItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
