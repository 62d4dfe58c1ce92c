/*
 * Turns test outcomes into TestAssert records and passes them to the Statistics sink under a test
 * case name, and it also writes resource containers to disk as JSON. Every logging method does
 * nothing while Statistics is null. All assert loggers except the firmware variant also drop
 * entries that have no unique name. Ids are the name lowercased, and trimmed in all but
 * LogSkipped. The range, comparison, firmware and skip variants fill different TestAssert fields
 * and Type values.
 */
using JalveLor.Robotics.Cloud.Devices;
using JalveLor.Statistics;

namespace JalveLor.TestSuite;
public class TestCaseStatisticsCollector : Interfaces.ITestCaseStatisticsCollector
{
    private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public Interfaces.IStatistics Statistics { get; set; }

    public void LogTestCase(string result, string name, string description, int duration)
    {
        // The null-conditional call means the case summary is dropped without error when there is
        // no sink.
        Statistics?.AddTestCase(result, name, description, duration);
    }

    public void Log<T>(T value, T min, T max, string description, TestOperator testOperator, bool passed, int duration, string uniqueName, string testCaseName)
    {
        // Entries without a unique name have no Id to file under, so they are dropped rather than
        // logged.
        if (Statistics == null || string.IsNullOrEmpty(uniqueName))
        {
            return;
        }

        // The Id is normalized, so " Volt_A " becomes "volt_a" while Name keeps the original text;
        // Min, Max and Actual go through JToken.FromObject so any T is stored as JSON.
        var assert = new TestAssert
        {
            Id = uniqueName.ToLower().Trim(),
            Name = uniqueName,
            Description = description,
            Type = "testCase",
            Passed = passed,
            Operation = testOperator.ToString(),
            Max = Newtonsoft.Json.Linq.JToken.FromObject(max),
            Min = Newtonsoft.Json.Linq.JToken.FromObject(min),
            Actual = Newtonsoft.Json.Linq.JToken.FromObject(value),
            Duration = duration
        };

        Statistics.AddAssert(testCaseName, assert);
    }

    public void Log<T>(T expected, T actual, string description, TestOperator testOperator, bool passed, int duration, string uniqueName, string testCaseName)
    {
        if (Statistics == null || string.IsNullOrEmpty(uniqueName))
        {
            return;
        }

        // The comparison variant fills Expected instead of Min and Max.
        var assert = new TestAssert
        {
            Id = uniqueName.ToLower().Trim(),
            Name = uniqueName,
            Description = description,
            Type = "testCase",
            Passed = passed,
            Operation = testOperator.ToString(),
            Actual = Newtonsoft.Json.Linq.JToken.FromObject(actual),
            Expected = Newtonsoft.Json.Linq.JToken.FromObject(expected),
            Duration = duration
        };

        Statistics.AddAssert(testCaseName, assert);
    }

    public void Log(bool passed, int duration, string firmwareType, string info, string testCaseName)
    {
        if (Statistics == null)
        {
            return;
        }

        // There is no unique-name guard here, and firmwareType must be non-null because ToLower is
        // called on it; the module is recorded as the firmware type.
        var assert = new TestAssert
        {
            Id = firmwareType.ToLower().Trim(),
            Name = firmwareType,
            Description = info,
            Type = "firmwareupdate",
            Module = firmwareType,
            Passed = passed,
            Duration = duration
        };

        Statistics.AddAssert(testCaseName, assert);
    }

    public void LogSkipped(string description, int duration, string uniqueName, string testCaseName)
    {
        if (Statistics == null || string.IsNullOrEmpty(uniqueName))
        {
            return;
        }

        // The Id is lowercased but not trimmed, and skipped entries are logged as passed with the
        // SkippedAssert operation.
        var assert = new TestAssert
        {
            Id = uniqueName.ToLower(),
            Name = uniqueName,
            Description = description,
            Operation = TestOperator.SkippedAssert.ToString(),
            Type = "testCase",
            Passed = true,
            Duration = duration
        };

        Statistics.AddAssert(testCaseName, assert);
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task; false means null data or a write
    /// failure, which is logged rather than thrown.
    /// </summary>
    public Task<bool> SaveAsync<T>(T data, string fileName) where T : IResourceContainer
    {
        if (data is null)
        {
            _logger.Error("Can not save null data");
            return Task.FromResult(false);
        }

        try 
        {
            // Overwrites any existing file at fileName with the container's JSON.
            System.IO.File.WriteAllText(fileName, data.ToJson());
        }
        catch (Exception ex) 
        {
            _logger.Error(ex);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }
}
