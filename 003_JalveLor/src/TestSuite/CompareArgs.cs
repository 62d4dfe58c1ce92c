/*
 * Bundles one comparison check: its value, what it was compared to, the outcome, owning test case,
 * visibility and unique name.
 */
namespace JalveLor.TestSuite;

public struct CompareArgs<T>
{
    public T Value { get; set; }

    public T ComparedTo { get; set; }

    public string Description { get; set; }

    public bool Passed { get; set; }

    public TestCase TestCase { get; set; }
    public bool Visible { get; set; }
    public string UniqueName { get; set; }
}
