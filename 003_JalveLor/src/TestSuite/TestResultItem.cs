/*
 * Records the outcome of one check in a TestCase, with its name, message, duration in whole
 * seconds as set by TestCase, and whether it was skipped.
 */
namespace JalveLor.TestSuite
{
    public class TestResultItem
    {
        public TestCase TestCase { get; set; }

        public string TestName { get; set; }

        public bool Successful { get; set; }

        public string Message { get; set; }

        public int Duration { get; set; }

        public string TestDescription { get; set; }

        public bool Skipped { get; set; }

        public string GetTestNameAndDescription()
        {
            // Joins name and description with " - " when both are present, uses whichever one is
            // non-empty otherwise, and falls back to a fixed placeholder when neither is; a name
            // of "Volt" with an empty description gives "Volt".
            return !string.IsNullOrEmpty(TestName) && !string.IsNullOrEmpty(TestDescription)
                ? TestName + " - " + TestDescription
                : string.IsNullOrEmpty(TestName)
                    ? string.IsNullOrEmpty(TestDescription) ? "(The test has no name or description)" : TestDescription
                    : TestName;
        }

    }
}
