/*
 * Test runner that the running script calls for asserts and test control. AddTestCase subscribes
 * to a case's pass and fail events and makes it current. Each assert computes its verdict, and
 * RecordRange or RecordCompare send it through Record into the current case and on to the
 * statistics collector. Terminate and Exit share the TestTerminated flag and stop the script
 * through the TerminateScript delegate set by the owner; Clear removes the event subscriptions. A
 * case must be current before asserts run, or their results are only logged as warnings.
 */
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;
using JalveLor.AlleZo;
using JalveLor.RalretraScripting;
using JalveLor.Bundle;
using JalveLor.Handheld.Petrol.Ehv;
using JalveLor.Cpms;
using static JalveLor.Cpms.CpmsScriptObject;
using JalveLor.Statistics;
using JalveLor.Linking;
using NLog;
using Microsoft.AspNetCore.SignalR.Client;

namespace JalveLor.TestSuite
{
    /// <summary>
    /// Records the asserts of the running script in the current test case and in the statistics
    /// collector. A failed assert in a case with StopOnFail set terminates the test.
    /// </summary>
    public class TestRunner : ITestRunner
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Default device for SafeSend and source of LinkHost for SafeGetNode; it must be non-null
        /// for SafeGetNode and for SafeSend calls that pass no device.
        /// </summary>
        private readonly IAlleZo _alleZo;
        /// <summary>
        /// May be null: every use is null-conditional, so asserts still reach the test case when
        /// there are no statistics.
        /// </summary>
        private readonly ITestCaseStatisticsCollector _statisticsCollector;
        /// <summary>
        /// May be null, in which case ShowManualVerification records a failure instead of showing
        /// anything.
        /// </summary>
        private readonly IExtendedTestDialogs _dialogs;

        public TestRunner(IAlleZo alleZo, ITestCaseStatisticsCollector statisticsCollector, IExtendedTestDialogs dialogs)
        {
            _alleZo = alleZo;
            _statisticsCollector = statisticsCollector;
            _dialogs = dialogs;
        }

        /// <summary>
        /// Fires for every result item of every test case of this runner.
        /// </summary>
        public event EventHandler<TestResultItem> NewTestResultItem;

        /// <summary>
        /// Target of every recorded result; AddTestCase moves it to the newest case and Clear sets
        /// it to null.
        /// </summary>
        public TestCase CurrentTestCase { get; internal set; }

        /// <summary>
        /// Cases in the order they were added, each with its pass and fail events wired to this
        /// runner until Clear.
        /// </summary>
        public List<TestCase> TestCases { get; } = new();

        /// <summary>
        /// Within this class only Clear writes it, setting it back to false.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Set by Terminate and Exit and cleared by AcknowledgeTerminated and Clear; while it is
        /// true, Terminate adds no further fail to the case.
        /// </summary>
        public bool TestTerminated { get; set; }

        /// <summary>
        /// When false, Terminate still marks the test terminated and fails the case, but does not
        /// call TerminateScript.
        /// </summary>
        public bool CanTestBeTerminated { get; set; } = true;

        /// <summary>
        /// True while a test suite executes its sequence.
        /// </summary>
        public bool Running { get; internal set; }

        /// <summary>
        /// Stops the script when the test is terminated; set by the test suite that owns the script.
        /// </summary>
        internal Action<string> TerminateScript { get; set; }

        /// <summary>
        /// Runs a nested bundle by name; set by the test suite that owns the bundle.
        /// </summary>
        internal Action<string> BundleExecutor { get; set; }

        /// <summary>
        /// Adds a test case to hold the results of a script run outside a test suite.
        /// </summary>
        public void AddPlaceholderTestCase()
        {
            // Goes through AddTestCase, so it becomes the current case and its results raise
            // NewTestResultItem.
            AddTestCase(new TestCase { Name = "placeholder" });
        }

        internal void AddTestCase(TestCase testCase)
        {
            // Both events go to one handler, so NewTestResultItem forwards passes and failures
            // alike.
            testCase.TestFailed += TestCaseNewResultItem;
            testCase.TestSuccessful += TestCaseNewResultItem;
            TestCases.Add(testCase);
            // Earlier cases stay in TestCases but receive no more results once a new case is
            // current.
            CurrentTestCase = testCase;
        }

        public void AcknowledgeTerminated()
        {
            // Re-arms Terminate, so its next call fails the current case again.
            TestTerminated = false;
        }

        public void DismissDialog(bool passed, string testDescription, string uniqueName = "")
        {
            // The description serves as both the message and the description of the recorded item.
            Record(passed, testDescription, uniqueName, testDescription);
        }

        /// <summary>
        /// Ends the test early without failing it.
        /// </summary>
        public void Exit(string exitDescription)
        {
            _logger.Info("Test exit: " + exitDescription);
            // Records a pass, not a failure, and is skipped when no case is current.
            CurrentTestCase?.Pass(exitDescription, "exit");
            // With the flag set, a Terminate after Exit adds no fail until AcknowledgeTerminated
            // or Clear resets it.
            TestTerminated = true;
            // Invoked regardless of CanTestBeTerminated, unlike in Terminate.
            TerminateScript?.Invoke(exitDescription);
        }

        public void ShowManualVerification(string title, string description, string name, bool visible)
        {
            // A null mediaResource selects the dialog overload without media.
            ShowManualVerification(title, description, name, visible, null);
        }

        public void ShowManualVerification(string title, string description, string name, bool visible, string mediaResource)
        {
            if (_dialogs == null)
            {
                // Goes through Record, so with StopOnFail set this also terminates the test.
                Record(false, $"No dialogs to show manual verification '{title}'", name, description);
                return;
            }

            // Only null picks the two-argument overload; an empty string still goes to the media
            // overload.
            var passed = mediaResource == null
                ? _dialogs.ShowManualVerification(title, description)
                : _dialogs.ShowManualVerification(title, description, mediaResource);
            // The title becomes the result message, and the description is kept as the item's
            // description.
            Record(passed, title, name, description);
        }

        public void AreInRange(long value, long min, long max, string description, string name = "", bool visible = true)
        {
            // Bounds are inclusive: value 10 with min 0 and max 10 passes, while 11 fails with '11
            // is not in range [0, 10]'.
            RecordRange(value >= min && value <= max, value, min, max, description, name, TestOperator.AssertInRange,
                $"{value} is not in range [{min}, {max}]");
        }

        public void AreInRange(double value, double min, double max, string description, string name = "", bool visible = true)
        {
            // A NaN value fails here, since both comparisons with NaN are false.
            RecordRange(value >= min && value <= max, value, min, max, description, name, TestOperator.AssertInRange,
                $"{value} is not in range [{min}, {max}]");
        }

        public void AreNotInRange(long value, long min, long max, string description, string name = "", bool visible = true)
        {
            // The boundaries count as in range, so value 10 with max 10 fails.
            RecordRange(value < min || value > max, value, min, max, description, name, TestOperator.AssertNotInRange,
                $"{value} is in range [{min}, {max}]");
        }

        public void AreNotInRange(double value, double min, double max, string description, string name = "", bool visible = true)
        {
            // NaN fails this too: neither value < min nor value > max holds, so NaN fails both
            // range asserts.
            RecordRange(value < min || value > max, value, min, max, description, name, TestOperator.AssertNotInRange,
                $"{value} is in range [{min}, {max}]");
        }

        public void AreGreaterThan(long value, long comparedTo, string description, string name = "", bool visible = true)
        {
            // Strict, so equal values fail. comparedTo goes in the expected position, so
            // statistics log it as expected and value as actual.
            RecordCompare(value > comparedTo, comparedTo, value, description, name, TestOperator.AssertGreaterThan,
                $"{value} is not greater than {comparedTo}");
        }

        public void AreGreaterThan(double value, double comparedTo, string description, string name = "", bool visible = true)
        {
            RecordCompare(value > comparedTo, comparedTo, value, description, name, TestOperator.AssertGreaterThan,
                $"{value} is not greater than {comparedTo}");
        }

        public void AreLessThan(long value, long comparedTo, string description, string name = "", bool visible = true)
        {
            // Also strict: value 5 against 5 fails with '5 is not less than 5'.
            RecordCompare(value < comparedTo, comparedTo, value, description, name, TestOperator.AssertLessThan,
                $"{value} is not less than {comparedTo}");
        }

        public void AreLessThan(double value, double comparedTo, string description, string name = "", bool visible = true)
        {
            RecordCompare(value < comparedTo, comparedTo, value, description, name, TestOperator.AssertLessThan,
                $"{value} is not less than {comparedTo}");
        }

        public void AreEqual<T>(T expected, T actual, string description, string name = "", bool visible = true)
        {
            // Both values are boxed to object; numbers and sequences go to statistics in their
            // Loggable form, and other values go unchanged.
            RecordCompare<object>(ValuesEqual(expected, actual), Loggable(expected), Loggable(actual), description, name,
                TestOperator.AssertEqual, $"Expected {expected.FormatAsString()}, was {actual.FormatAsString()}");
        }

        public void AreEqual(double expected, double actual, double delta, string description, string name = "", bool visible = true)
        {
            // The tolerance is inclusive: expected 1.0, actual 1.05 and delta 0.1 give a
            // difference of 0.05, which passes; a NaN on either side fails.
            RecordCompare(Math.Abs(expected - actual) <= delta, expected, actual, description, name, TestOperator.AssertEqual,
                $"Expected {expected} +/- {delta}, was {actual}");
        }

        public void AreNotEqual<T>(T notExpected, T actual, string description, string name = "", bool visible = true)
        {
            // The exact negation of the ValuesEqual check used by AreEqual.
            RecordCompare<object>(!ValuesEqual(notExpected, actual), Loggable(notExpected), Loggable(actual), description, name,
                TestOperator.AssertNotEqual, $"Expected other than {notExpected.FormatAsString()}");
        }

        public void AreNotEqual(double notExpected, double actual, double delta, string description, string name = "", bool visible = true)
        {
            // A difference of exactly delta counts as equal and fails; the difference must be
            // strictly larger.
            RecordCompare(Math.Abs(notExpected - actual) > delta, notExpected, actual, description, name, TestOperator.AssertNotEqual,
                $"Expected other than {notExpected} +/- {delta}, was {actual}");
        }

        public void Fail(string message, string name = "")
        {
            // The message doubles as the description; under StopOnFail a failure here terminates
            // the test.
            Record(false, message, name, message);
        }

        public void Pass(string message, string name = "")
        {
            Record(true, message, name, message);
        }

        /// <summary>
        /// A response other than Ok after the last attempt is recorded as a failure and returned.
        /// A missing response counts as Timeout.
        /// </summary>
        public RalretraElement SafeSend(string command, int timeout, IAlleZo alleZo = null, int attempts = 1, ResponseResult? retryOn = null)
        {
            // When the alleZo argument is given, it replaces the runner's default device for every
            // attempt.
            var device = alleZo ?? _alleZo;
            RalretraElement response = null;
            // Starting at Timeout means that attempts of 0 or less skip the loop, record
            // '<command>: Timeout' as a failure and return null.
            var result = ResponseResult.Timeout;
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                response = device.Send(command, timeout);
                result = response?.ResponseResult ?? ResponseResult.Timeout;
                // Ok always ends the loop. With retryOn null, any other result retries; with
                // retryOn set, only that result retries and any other ends the loop. Example:
                // attempts 3 with retryOn Timeout, where the first reply is Timeout and the second
                // is another non-Ok result, gives two sends and then a failure.
                if (result == ResponseResult.Ok || (retryOn.HasValue && result != retryOn.Value))
                {
                    break;
                }
            }

            // Only the last attempt's result is judged; failed earlier attempts leave no record.
            if (result != ResponseResult.Ok)
            {
                // The command text serves as the assert name too.
                Fail($"{command}: {result}", command);
            }

            // The last response is returned even after a failure, and may be null.
            return response;
        }

        public INode SafeGetNode(string nodeName)
        {
            // Exact, case-sensitive match on Name, where the first match wins; a missing LinkHost
            // gives null just as a missing node does.
            var node = _alleZo.LinkHost?.Nodes.FirstOrDefault(n => n.Name == nodeName);
            if (node == null)
            {
                // Records a failure but still returns null, so callers must check the result.
                Fail($"Node {nodeName} not found", nodeName);
            }

            return node;
        }

        /// <summary>
        /// Fails the current test case once and stops the script, unless CanTestBeTerminated is
        /// false: then the test ends after the running method.
        /// </summary>
        public void Terminate(string message)
        {
            _logger.Info("Test terminated: " + message);
            // Only the first Terminate fails the case; later calls just log and, if allowed, stop
            // the script again.
            if (!TestTerminated)
            {
                TestTerminated = true;
                CurrentTestCase?.Fail(message, "terminated");
            }

            if (CanTestBeTerminated)
            {
                TerminateScript?.Invoke(message);
            }
        }

        public void Begin()
        {
            // Does nothing when no case is current.
            CurrentTestCase?.Begin();
        }

        public void End()
        {
            if (CurrentTestCase == null)
            {
                return;
            }

            CurrentTestCase.End();
            // Logs 'passed' or 'failed' from the case's Passed flag, with its Duration multiplied
            // by 1000.
            _statisticsCollector?.LogTestCase(CurrentTestCase.Passed ? "passed" : "failed", CurrentTestCase.Name,
                CurrentTestCase.Description, CurrentTestCase.Duration * 1000);
        }

        public void ExecuteBundle(string bundle)
        {
            if (BundleExecutor == null)
            {
                // Recorded as a failure, so under StopOnFail this terminates the test.
                Fail($"No test suite to execute bundle {bundle}", bundle);
                return;
            }

            BundleExecutor(bundle);
        }

        public void Clear()
        {
            // Unsubscribing first stops cleared cases from later raising NewTestResultItem through
            // this runner.
            foreach (var testCase in TestCases)
            {
                testCase.TestFailed -= TestCaseNewResultItem;
                testCase.TestSuccessful -= TestCaseNewResultItem;
            }

            TestCases.Clear();
            CurrentTestCase = null;
            // Running and CanTestBeTerminated keep their values across Clear.
            Completed = false;
            TestTerminated = false;
        }

        public void Dispose()
        {
            Clear();
            // After disposal, Terminate and Exit no longer stop a script, and ExecuteBundle
            // records a failure.
            TerminateScript = null;
            BundleExecutor = null;
        }

        private static bool ValuesEqual(object expected, object actual)
        {
            // Static Equals covers values of the same type and two nulls, which count as equal.
            if (Equals(expected, actual))
            {
                return true;
            }

            // Exactly one side is null here, and that is never equal.
            if (expected == null || actual == null)
            {
                return false;
            }

            // Numbers of different types (an int from the bundle, a long or BigInteger from the
            // script) and lists (a python list against an array) compare by their text.
            if (expected.TryGetNumber(out var expectedNumber) && actual.TryGetNumber(out var actualNumber))
            {
                return expectedNumber.InternalString == actualNumber.InternalString;
            }

            // Strings are excluded so they are never compared as sequences; two unequal strings
            // end up false.
            return expected is not string && actual is not string
                   && expected.TryGetEnumerable(out var expectedList) && actual.TryGetEnumerable(out var actualList)
                   && expectedList.InternalString == actualList.InternalString;
        }

        private static object Loggable(object value)
        {
            // Numbers and enumerables are replaced by their ActualValue for statistics; null and
            // other values pass through unchanged.
            return value != null && (value.TryGetNumber(out var text) || value.TryGetEnumerable(out text)) ? text.ActualValue : value;
        }

        private void RecordRange<T>(bool passed, T value, T min, T max, string description, string name, TestOperator testOperator, string failMessage)
        {
            var item = Record(passed, passed ? $"{value}" : failMessage, name, description);
            // Without a current case, Record returns null, yet the collector still gets the entry
            // with duration 0 and a null case name.
            _statisticsCollector?.Log(value, min, max, description, testOperator, passed, item?.Duration ?? 0, name, CurrentTestCase?.Name);
        }

        private void RecordCompare<T>(bool passed, T expected, T actual, string description, string name, TestOperator testOperator, string failMessage)
        {
            // On a pass the message is just the actual value; the comparison text appears only on
            // failure.
            var item = Record(passed, passed ? $"{actual}" : failMessage, name, description);
            _statisticsCollector?.Log(expected, actual, description, testOperator, passed, item?.Duration ?? 0, name, CurrentTestCase?.Name);
        }

        private TestResultItem Record(bool passed, string message, string name, string description)
        {
            if (CurrentTestCase == null)
            {
                // Without a case the result is only logged, and even a failure cannot terminate
                // the test.
                _logger.Warn($"No test case to record '{message}' in");
                return null;
            }

            var item = passed ? CurrentTestCase.Pass(message, description, name) : CurrentTestCase.Fail(message, name, description);
            // Terminate then calls Fail on the case once more with 'terminated', unless the test
            // was already terminated, so a stopping failure can leave two fail items.
            if (!passed && CurrentTestCase.StopOnFail)
            {
                Terminate(message);
            }

            return item;
        }

        private void TestCaseNewResultItem(object sender, TestResultItem e)
        {
            // Re-raised with the runner as sender, so subscribers receive the runner rather than
            // the case.
            NewTestResultItem?.Invoke(this, e);
        }
    }
}
