/*
 * Holds one integer range check: the value, its Min and Max bounds, the outcome, owning test case,
 * visibility and unique name.
 */
namespace JalveLor.TestSuite;

public struct InRangeArgs
{
    public long Value { get; set; }

    public long Min { get; set; }

    public long Max { get; set; }

    public string Description { get; set; }

    public bool Passed { get; set; }

    public TestCase TestCase { get; set; }
    public bool Visible { get; set; }
    public string UniqueName { get; set; }
}
