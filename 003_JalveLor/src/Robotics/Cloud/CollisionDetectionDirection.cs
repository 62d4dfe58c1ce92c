/*
 * Direction choice; Both is value 0 and so the default.
 */
namespace JalveLor.Robotics.Cloud
{
    public enum CollisionDetectionDirection
    {
        Both,
        Front,
        Rear
    }
}
