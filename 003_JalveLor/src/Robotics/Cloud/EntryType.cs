/*
 * Entry categories numbered 0 to 4, ending with Other.
 */
namespace JalveLor.Robotics.Cloud
{
    public enum EntryType
    {
        Media,
        Firmware,
        Testsuit,
        Document,
        Other
    }
}
