namespace JalveLor.Format
{
    /// <summary>
    /// Base of the configuration kinds RalretraFormatter.DeserializeConfig returns.
    /// </summary>
    public class JalveLorConfig
    {
    }
}
