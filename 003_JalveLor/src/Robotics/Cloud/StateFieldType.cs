/*
 * Kinds of state field, numbered 0 to 4 in declared order.
 */
namespace JalveLor.Robotics.Cloud
{
    public enum StateFieldType
    {
        SerialNumber,
        ProductionDate,
        BoardType,
        Revision,
        Number
    }
}
