namespace JalveLor.Robotics.MowerInterface.Extensions
{
    /// <summary>
    /// Writes a bool as RALRETRA message arguments take it.
    /// </summary>
    public static class BooleanExtensions
    {
        public static string ToMessageValue(this bool value)
        {
            return value ? "1" : "0";
        }
    }
}
