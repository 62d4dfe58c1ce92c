namespace JalveLor.TestSuite
{
    /// <summary>
    /// Used for testing primitives.
    /// </summary>
    public interface IAssert
    {
        /// <summary>
        /// A good assert needs to have a reference to the test runner - this
        /// is because it should be able to terminate the ongoing test if it fails
        /// </summary>
        ITestRunner TestRunner { get; set; }

        /// <summary>
        /// Identifies the assert within a test case, and can be left empty when only the
        /// description is shown.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Chooses how Value and MaxValue are compared, and SkippedAssert compares nothing at all.
        /// </summary>
        TestOperator Operand { get; set; }

        string Description { get; set; }

        /// <summary>
        /// The current value to test - this can be either a primitive type,
        /// a string, or an array of values, ie byte[] or short[]
        /// </summary>
        object Value { get; }

        /// <summary>
        /// Holds the upper bound for the range operators, and for the other operators it may go
        /// unused.
        /// </summary>
        object MaxValue { get; }

        /// <summary>
        /// Perform an assert against the input data.
        /// </summary>
        /// <param name="value">The operand value</param>
        void Check(object value);
    }

    /// <summary>
    /// Defines the different operands for asserts
    /// </summary>
    public enum TestOperator
    {
        /// <summary>
        /// Compares if two entries are equal, which will be passed as param1 and param2.
        /// </summary>
        AssertEqual,
        /// <summary>
        /// Compares if two entries are not equal, which will be passed as param1 and param2.
        /// </summary>
        AssertNotEqual,
        /// <summary>
        /// Compares if the first value is within the given range.
        /// </summary>
        AssertInRange,
        /// <summary>
        /// Verifies that the first value is NOT within the range defined by the next two params.
        /// </summary>
        AssertNotInRange,
        /// <summary>
        /// Compares if the first parameter is greater than the second.
        /// </summary>
        AssertGreaterThan,
        /// <summary>
        /// Compares if the first parameter is less than the second.
        /// </summary>
        AssertLessThan,
        /// <summary>
        /// This assert is not actually compared against anything.
        /// </summary>
        SkippedAssert
    }
}
