/*
 * Access levels 0–4, Operator up to Development, in declared order.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum MowerAccessLevel
    {
        Operator,
        Installation,
        Service,
        AdvancedService,
        Development
    }
}
