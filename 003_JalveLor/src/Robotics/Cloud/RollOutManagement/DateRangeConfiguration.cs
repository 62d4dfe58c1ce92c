/*
 * Holds an integer Start and Stop, and nothing here orders or bounds them.
 */
namespace JalveLor.Robotics.Cloud.RollOutManagement;

public class DateRangeConfiguration
{
    public int Start { get; set; }
    public int Stop { get; set; }
}
