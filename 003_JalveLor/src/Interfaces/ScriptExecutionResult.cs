namespace JalveLor.Interfaces
{
    /// <summary>
    /// Outcome of loading or running a script; Text holds the error message when Result is Error.
    /// </summary>
    public class ScriptExecutionResult
    {
        public string Text { get; set; }

        public ScriptResult Result { get; set; }
    }
}
