/*
 * Builds a small test bundle zip, loads it into a TestSuite wired to a Python script handler and
 * an AlleZo with no device, runs it to completion and checks the outcome. RunAsync keeps the order
 * the suite needs: script handler initialised, bundle loaded, executed, then closed. It returns
 * the suite, the statistics collector and the messages raised on ScriptError. Each bundle test
 * varies only the body of run() and reads the latest result, the list of test cases and the
 * collected statistics. The last test drives an Assertion directly against a TestRunner, with no
 * bundle.
 */
using System.IO.Compression;
using JalveLor.RalretraScripting;
using JalveLor.TestSuite;
using JalveLor.Zip;
using Xunit;

namespace Robotics.Tests;

public class TestSuiteTests
{
    // A bundle zip: a mandatory file whose methods run and after() run in turn, a cleanup, and
    // an assert "sum" (= 2) for ralretraAsserts.
    private static string Bundle(string script)
    {
        // Each call gets its own temp directory, so bundles built by tests running side by side
        // don't overwrite one another; the zip is written next to it as dir + ".zip".
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "index.json"), """
            {"name": "check", "asserts": "asserts.json",
             "sequence": [{"file": "check.py", "mandatory": true, "methods": ["run", "after()"]}],
             "cleanup": {"file": "check.py", "method": "cleanup"}}
            """);
        File.WriteAllText(Path.Combine(dir, "asserts.json"),
            """[{"name": "sum", "operand": "=", "value": 2, "description": "one and one"}]""");
        // after() and cleanup() are appended to every script so each bundle defines them, and each
        // calls Pass so that it shows up as a test case.
        File.WriteAllText(Path.Combine(dir, "check.py"), script +
            "\ndef after():\n    ralretraTestRunner.Pass('after ran', 'after')\n" +
            "def cleanup():\n    ralretraTestRunner.Pass('cleaned', 'cleanup')\n");
        ZipFile.CreateFromDirectory(dir, dir + ".zip");
        return dir + ".zip";
    }

    private static async Task<(TestSuite Suite, TestCaseStatisticsCollector Collector, List<string> Errors)> RunAsync(string script)
    {
        var alleZo = new JalveLor.AlleZo.AlleZo(null, null, null);
        var collector = new TestCaseStatisticsCollector();
        var suite = new TestSuite(new ZipBundle(), null, alleZo, collector, null, null, Path.GetTempPath());
        var errors = new List<string>();
        suite.ScriptError += (_, e) => errors.Add(e.Message);
        suite.InitScriptHandler(new PythonScriptHandler(), alleZo, null, null, null, null, null, null, null, null, alleZo.LinkHost);
        suite.Load(Bundle(script));
        await suite.Execute(false, null, CancellationToken.None);
        suite.Close();
        return (suite, collector, errors);
    }

    [Fact]
    public async Task BundleWhoseAssertsHoldPasses()
    {
        var (suite, collector, errors) = await RunAsync("def run():\n    ralretraAsserts.Check('sum', 1 + 1)\n");

        Assert.Empty(errors);
        Assert.True(suite.LatestTestResult.Pass);
        // Test cases are expected in sequence order, with the cleanup last.
        Assert.Equal(["run", "after()", "cleanup"], suite.TestRunner.TestCases.Select(t => t.Name));
        var statistics = (JalveLor.Statistics.Statistics)collector.Statistics;
        Assert.True(statistics.Tests.Single(t => t.Name == "run").Asserts.Single().Passed);
    }

    [Fact]
    public async Task FailedAssertInAMandatoryFileFailsTheResultAndSkipsTheRestButNotTheCleanup()
    {
        // 1 + 2 gives 3 against the expected 2, so the assert fails and the Pass after it is
        // expected never to run.
        var (suite, _, _) = await RunAsync("def run():\n    ralretraAsserts.Check('sum', 1 + 2)\n    ralretraTestRunner.Pass('not reached', 'late')\n");

        Assert.True(suite.LatestTestResult.Failed);
        Assert.Equal("Expected 2, was 3", suite.LatestTestResult.FailMessage);
        // after() is absent because the failure stops the rest of the mandatory file, while
        // cleanup still runs.
        Assert.Equal(["run", "cleanup"], suite.TestRunner.TestCases.Select(t => t.Name));
        // The failed assert is the only result item in run; the 'late' Pass would have added a
        // second.
        Assert.Single(suite.TestRunner.TestCases[0].TestResultItems);
    }

    [Fact]
    public async Task ScriptErrorIsRaisedAndFailsTheResult()
    {
        var (suite, _, errors) = await RunAsync("def run():\n    undefined_name\n");

        Assert.Contains(errors, e => e.Contains("undefined_name"));
        Assert.True(suite.LatestTestResult.Failed);
        Assert.Contains("undefined_name", suite.LatestTestResult.FailMessage);
    }

    [Fact]
    public async Task CommandSentThroughAlleZoWithoutAnOkAnswerFailsTheTest()
    {
        // The AlleZo has no device, so the command gets no answer.
        var (suite, _, _) = await RunAsync("def run():\n    ralretraTestRunner.SafeSend('System.GetSwPackageVersionString()', 100)\n");

        Assert.True(suite.LatestTestResult.Failed);
        Assert.Equal("System.GetSwPackageVersionString(): Undefined", suite.LatestTestResult.FailMessage);
    }

    [Fact]
    public void ScriptBoolCheckedAgainstABooleanAssertPasses()
    {
        // A bundle stores a boolean assert value as 1; the script checks it with True.
        var runner = new TestRunner(null, new TestCaseStatisticsCollector(), null);
        // Check records its result on a test case, so a placeholder is added first for Single to
        // find.
        runner.AddPlaceholderTestCase();
        var assertion = new Assertion(1) { Operand = TestOperator.AssertEqual, Name = "flag", Description = "flag set", TestRunner = runner };

        assertion.Check(true);

        Assert.True(runner.TestCases.Single().TestResultItems.Single().Successful);
    }
}
