/*
 * Levels declared from None (0) to Admin (3), so comparing numeric values follows this order.
 */
namespace JalveLor.Robotics.Cloud.Authentication
{
    public enum RoleAccessLevel
    {
        None,
        Read,
        Write,
        Admin
    }
}
