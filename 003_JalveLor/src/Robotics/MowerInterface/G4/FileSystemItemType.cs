/*
 * Distinguishes File (0, the default) from Directory (1).
 */
namespace JalveLor.Robotics.MowerInterface.G4
{
    public enum FileSystemItemType
    {
        File,
        Directory
    }
}
