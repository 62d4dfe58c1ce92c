/*
 * Test statistics contracts. A collector logs test cases, range and comparison asserts, pass or
 * fail results with a firmware type, and skips. A statistics record holds run identity, outcome
 * flags, tags, test cases, asserts and named resources.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Statistics;
using JalveLor.TestSuite;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// TestRunner calls LogTestCase from End and the two generic Log overloads from its range and
    /// comparison asserts, always behind a null-conditional check.
    /// </summary>
    public interface ITestCaseStatisticsCollector
    {
        IStatistics Statistics { get; set; }
        void LogTestCase(string result, string name, string description, int duration);
        /// <summary>
        /// Range form: the value is checked against min and max.
        /// </summary>
        void Log<T>(T value, T min, T max, string description, TestOperator testOperator, bool passed, int duration, string uniqueName, string testCaseName);
        /// <summary>
        /// Comparison form: TestRunner's greater-than and less-than asserts pass the compared-to
        /// value as expected.
        /// </summary>
        void Log<T>(T expected, T actual, string description, TestOperator testOperator, bool passed, int duration, string uniqueName, string testCaseName);
        void Log(bool passed, int duration, string firmwareType, string info, string testCaseName);
        void LogSkipped(string description, int duration, string uniqueName, string testCaseName);
        Task<bool> SaveAsync<T>(T data, string fileName) where T : IResourceContainer;
    }

    public interface IStatistics
    {

        string Id { get; set; }
        string Source { get; set; }
        string SnapshotRef { get; set; }
        SnapshotModel Snapshot { get; set; }
        string SourceVersion { get; set; }
        string Type { get; set; }
        System.DateTime DateTime { get; set; }
        /// <summary>
        /// Passed, Duration, TestBundle and Canceled are write-only.
        /// </summary>
        bool Passed { set; }
        int Duration { set; }
        string TestBundle { set; }
        string TestStationId { get; set; }
        bool Canceled { set; }
        string ProductionPacket { get; set; }

        void AddTag(string tag);
        void AddTestCase(string result, string name, string description, int duration);
        void AddTestCase(string result, string name, List<string> description, int duration);

        /// <summary>
        /// timeoutMs defaults to 30000, that is 30 seconds; the second overload adds a
        /// CancellationToken.
        /// </summary>
        bool QueryDevice(bool writeToDisc = false, int timeoutMs = 30000);
        bool QueryDevice(CancellationToken cancellationToken, bool writeToDisk = false, int timeoutMs = 30000);

        void SetState(string key, string value);

        bool ValidateStatistics();

        void AddAssert(string testCase, JalveLor.Robotics.Cloud.Devices.TestAssert assert);

        Resource GetResource(string name, bool deleteOnSuccess = false, string group = null, string extension = "bin");

        bool IsEmpty();

        Task WaitForPendingWritesAsync(CancellationToken cancel);

    }
}
