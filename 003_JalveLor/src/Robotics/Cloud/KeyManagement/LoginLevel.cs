/*
 * Three login levels, numbered 0 Operator, 1 Service and 2 Advanced.
 */
namespace JalveLor.Robotics.Cloud.KeyManagement
{
    public enum LoginLevel
    {
        Operator,
        Service,
        Advanced
    }
}
