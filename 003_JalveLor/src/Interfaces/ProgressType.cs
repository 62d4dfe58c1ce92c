namespace JalveLor.Interfaces
{
    /// <summary>
    /// How a test dialog shows the progress of the condition it waits for.
    /// </summary>
    public enum ProgressType
    {
        None = 0
    }
}
