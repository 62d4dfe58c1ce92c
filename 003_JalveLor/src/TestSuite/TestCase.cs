/*
 * Collects the result items of one test case between Begin and End and raises events as they
 * arrive. Begin starts both stopwatches and raises TestBegin. Each Pass, Fail or Skip call goes
 * through CreateTestResultItem, which stamps the item with the time since the previous item (or
 * since Begin), stores it and raises TestSuccessful or TestFailed. End stops the overall
 * stopwatch, records Duration in whole seconds, sets DidRun and raises TestEnd. Passed is derived
 * from the stored items, so one unsuccessful item fails the whole case, and Clear empties them for
 * another run.
 */
using System.Diagnostics;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Statistics;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Format;

namespace JalveLor.TestSuite;

public class TestCase
{
    /// <summary>
    /// Items are kept in creation order, and Passed, Failed and TestResultItems all read from this
    /// list.
    /// </summary>
    private readonly List<TestResultItem> _testResultItems = new();
    /// <summary>
    /// Times the whole case from Begin to End, and is reset in End so the next Begin starts from
    /// zero.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();
    /// <summary>
    /// Times the gap between consecutive result items; End leaves it running.
    /// </summary>
    private readonly Stopwatch _testResultStopwatch = new();
    
    public TestCase()
    {
        // New cases start enabled.
        Enabled = true;
    }

    public event EventHandler<TestResultItem> TestFailed;
    public event EventHandler<TestResultItem> TestSuccessful;
    public event EventHandler<string> TestBegin;
    public event EventHandler<string> TestEnd;
    public event EventHandler<int> ProgressChanged;

    public bool IsCleanup { get; set; }

    public bool StopOnFail { get; set; }

    public bool ContainsBatchTest { get; internal set; }

    public string WorkingFolder { get; set; }

    public string File { get; set; }

    public string Name { get; set; }


    public bool Enabled { get; set; }

    /// <summary>
    /// True when no stored item is unsuccessful, so an empty case, including one just cleared,
    /// counts as passed, and skipped items, which are stored as successful, don't fail it.
    /// </summary>
    public bool Passed => _testResultItems.FirstOrDefault(i => !i.Successful) == null;

    public bool Failed => !Passed;

    /// <summary>
    /// The test was runned
    /// </summary>
    public bool DidRun { get; set; }

    /// <summary>
    /// Whole seconds so far, truncated by integer division (1999 ms gives 1), and it reads 0 after
    /// End resets the stopwatch.
    /// </summary>
    public int ElapsedTime => (int)_stopwatch.ElapsedMilliseconds / 1000;

    public int Duration { get; set; }

    /// <summary>
    /// The test results
    /// </summary>
    public IEnumerable<TestResultItem> TestResultItems => _testResultItems;

    public string Description { get; set; }

    public bool Mandatory { get; set; }

    public bool IsNestedBundle { get; set; }

    /// <summary>
    /// Start the test case
    /// </summary>
    public void Begin()
    {
        _testResultStopwatch.Start();
        _stopwatch.Start();
        FireTestBegin(Name);
    }

    /// <summary>
    /// End the test case
    /// </summary>
    public void End()
    {
        DidRun = true;
        _stopwatch.Stop();
        // Read before the Reset below, which would zero ElapsedMilliseconds; for example 61500 ms
        // stores 61.
        Duration = (int)_stopwatch.ElapsedMilliseconds / 1000;
        FireTestEnd(Name);
        _stopwatch.Reset();
    }

    /// <summary>
    /// Fail the testcase
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public TestResultItem Fail(string message)
    {
        // A null message becomes empty for Message, but name and description keep the null.
        return CreateTestResultItem(message ?? "", false, message, message);
    }
    /// <summary>
    /// Fail the testcase with optional description
    /// </summary>
    /// <param name="message"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public TestResultItem Fail(string message, string name)
    {
        return CreateTestResultItem(message ?? "", false, name, name);
    }

    public TestResultItem Fail(string message, string name, string description)
    {
        // Unlike the other Fail overloads, a null message is stored as null.
        return CreateTestResultItem(message, false, name, description);
    }

    public TestResultItem Fail<T>(T expected, T actual, string description, string message, string name)
    {
        return CreateTestResultItem(message ?? "", false, name, description);
    }

    /// <summary>
    /// Indicates the batch ran successfully and will create the test result items.
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public TestResultItem Pass(string message)
    {
        return CreateTestResultItem(message, true, message, message);
    }

    /// <summary>
    /// Indicates the batch ran successfully and will create the test result items.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public TestResultItem Pass(string message, string name)
    {
        return CreateTestResultItem(message, true, name, name);
    }

    /// <summary>
    /// Note the parameter order: description comes before name here, the reverse of Fail(message,
    /// name, description).
    /// </summary>
    public TestResultItem Pass(string message, string description, string name)
    {
        return CreateTestResultItem(message, true, name, description);
    }

    public TestResultItem Pass<T>(T expected, T actual, string description, string name)
    {
        // The stored message is the actual value's string form, so an actual of 5 gives "5".
        return CreateTestResultItem($"{actual}", true, name, description);
    }

    public TestResultItem Skip(string description, string name)
    {
        // Skipped items are marked successful, so they raise TestSuccessful and leave Passed
        // unchanged.
        return CreateTestResultItem("skipped", true, name, description, true);
    }

    public void Clear()
    {
        // Resets the run state and results so the same case can run again.
        DidRun = false;
        Duration = 0;
        _testResultItems.Clear();
    }

    public void Progress(int value)
    {
        FireProgressChanged(value);
    }

    /// <summary>
    /// Invokes the <see cref="ProgressChanged"/> event with a percentage value.
    /// </summary>
    protected virtual void FireProgressChanged(int e)
    {
        ProgressChanged?.Invoke(this, e);
    }

    protected virtual void FireTestFailed(TestResultItem e)
    {
        TestFailed?.Invoke(this, e);
    }

    protected virtual void FireTestSuccessful(TestResultItem e)
    {
        TestSuccessful?.Invoke(this, e);
    }

    protected virtual void FireTestBegin(string s)
    {
        TestBegin?.Invoke(this, s);
    }

    protected virtual void FireTestEnd(string e)
    {
        TestEnd?.Invoke(this, e);
    }

    private TestResultItem CreateTestResultItem(string message, bool passed, string name, string description, bool skipped = false)
    {
        // With StopOnFail set, once any failure is stored, later calls store nothing, raise no
        // event and return null, so callers must expect null.
        if (Failed && StopOnFail)
        {
            return null;
        }

        // Stopped before being read so that Duration covers only the time since Begin or since the
        // previous item, in whole seconds.
        _testResultStopwatch.Stop();
        var testResultItem = new TestResultItem
        {
            TestDescription = description,
            Message = message,
            Successful = passed,
            TestCase = this,
            TestName = name,
            Duration = (int)_testResultStopwatch.ElapsedMilliseconds / 1000,
            Skipped = skipped
        };

        // Restarted from zero so the next item measures only its own interval.
        _testResultStopwatch.Reset();
        _testResultStopwatch.Start();

        // Added before the event fires, so handlers already see the new item in TestResultItems
        // and in Passed.
        _testResultItems.Add(testResultItem);

        if (passed)
        {
            FireTestSuccessful(testResultItem);
        }
        else
        {
            FireTestFailed(testResultItem);
        }
        
        return testResultItem;
    }
}
