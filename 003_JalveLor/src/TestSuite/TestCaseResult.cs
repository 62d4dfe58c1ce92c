namespace JalveLor.TestSuite;

/// <summary>
/// Represents a <see cref="TestExecutionHandle"/> run result.
/// </summary>
public class TestCaseResult
{
    public TestCaseResult(TestCase parent)
    {
        Parent = parent;
    }

    /// <summary>
    /// Parent test case
    /// </summary>
    public TestCase Parent { get; }

    /// <summary>
    /// Did <see cref="TestExecutionHandle"/> pass?
    /// </summary>
    public bool Pass => !Failed;

    /// <summary>
    /// Did <see cref="TestExecutionHandle"/> not pass?
    /// </summary>
    public bool Failed { get; set; }

    /// <summary>
    /// A message explaining why a <see cref="TestExecutionHandle"/> did not pass.
    /// </summary>
    public string FailMessage { get; set; }
    /// <summary>
    /// Duration of the test
    /// </summary>
    public TimeSpan Duration { get; set; }
}
