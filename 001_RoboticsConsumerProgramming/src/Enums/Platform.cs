/*
 * Operating system the program runs on, as ISettings.GetPlatform returns it.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum Platform
    {
        Windows,
        Mac
    }
}
