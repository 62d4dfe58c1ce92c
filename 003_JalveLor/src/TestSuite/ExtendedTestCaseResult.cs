/*
 * Extends a test case result with the test's name and description, and renders them with the fail
 * message as one line.
 */
namespace JalveLor.TestSuite;

public class ExtendedTestCaseResult : TestCaseResult
{
    public ExtendedTestCaseResult(TestCase parent, string failMessage, string testName, string testDescription, TimeSpan duration) : base(parent)
    {
        // Failed is copied from the parent when the result is built, so items added to the parent
        // afterwards don't change it.
        Failed = parent.Failed;
        FailMessage = failMessage;
        TestName = testName;
        TestDescription = testDescription;
        Duration = duration;
    }

    public string TestName { get; }

    public string TestDescription { get; }

    public override string ToString()
    {
        return $"{TestName} - {TestDescription} : {FailMessage}";
    }
}
