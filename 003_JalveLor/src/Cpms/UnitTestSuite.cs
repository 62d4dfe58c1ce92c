/*
 * Runs script test methods in a minimal TestSuite that has mostly null dependencies and a Python
 * script handler. RunMethod wraps one method of one script file in a temporary index JSON, runs it
 * through Run, and deletes the file afterwards. Run loads an index file and executes the suite. It
 * captures the statistics object raised by StatisticsCreated and throws if the latest result did
 * not pass. Otherwise it waits for pending statistics writes and returns that object.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NLog;
using JalveLor.Statistics;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.RalretraScripting;

namespace JalveLor.Cpms;

public static class UnitTestSuite
{
    public static async Task<JalveLor.Statistics.Statistics> RunMethod(string scriptFile, string methodName, Action<CpmsScriptObject, JalveLor.Statistics.Statistics> onStatisticsCreated = null, string statisticsFolder="")
    {
        // "Check" becomes "Check()"; a name already ending in "()" is left unchanged.
        methodName = methodName.EndsWith("()") ? methodName : (methodName + "()");
        // The index holds a single sequence step, listing the script file and the one method.
        var indexJson = new JObject
        {
            { "name", "test" },
            { "description", "none" },
            {
                "sequence", new JArray
                {
                    new JObject { { "file", scriptFile }, { "methods", new JArray { methodName } } }
                }
            },
            { "metadata", new JObject() }
        };

        statisticsFolder = string.IsNullOrWhiteSpace(statisticsFolder) ? Environment.CurrentDirectory : statisticsFolder;
        // A GUID file name keeps concurrent runs that share the folder from overwriting each
        // other's index.
        var tempFile = Path.Combine(statisticsFolder, Guid.NewGuid().ToString() + ".json");
        File.WriteAllText(tempFile, indexJson.ToString());
        try
        {
            return await Run(tempFile, onStatisticsCreated, statisticsFolder);
        }
        finally
        {
            // Runs even when Run throws, including the exception raised for a failed test.
            File.Delete(tempFile);
        }
    }

    public static async Task<JalveLor.Statistics.Statistics> Run(string indexJsonFile, Action<CpmsScriptObject, JalveLor.Statistics.Statistics> onStatisticsCreated = null, string statisticsFolder="")
    {
        if (string.IsNullOrWhiteSpace(statisticsFolder))
            statisticsFolder = Environment.CurrentDirectory;
        var alleZo = new JalveLor.AlleZo.AlleZo(null, null, null);
        var testSuite = new JalveLor.TestSuite.TestSuite(null, null, alleZo, new TestCaseStatisticsCollector(), null, null, "", null);
        testSuite.StatisticsFolder = statisticsFolder;
        var scriptObject = new CpmsScriptObject(testSuite);
        JalveLor.Statistics.Statistics result = null;
        testSuite.InitScriptHandler(new PythonScriptHandler(null, null), alleZo, null, null, null, null, null, null,null,
            null, null, scriptObject, null,null, false);
        // The handler is attached before Execute. If statistics are raised more than once, the
        // last object is returned while the callback sees each one, and an object that is not a
        // Statistics arrives as null.
        testSuite.StatisticsCreated += (o, s) =>
        {
            result = s as JalveLor.Statistics.Statistics;
            onStatisticsCreated?.Invoke(scriptObject, s as JalveLor.Statistics.Statistics);
        };
        testSuite.LoadFromIndexFile(indexJsonFile);
        await testSuite.Execute(false);
        // This throws before pending statistics writes are awaited.
        if (!testSuite.LatestTestResult.Pass)
            throw new Exception(testSuite.LatestTestResult.FailMessage);

        if (result != null)
        {
            await result.WaitForPendingWritesAsync(default);
        }

        // Null if no StatisticsCreated event was raised.
        return result;
    }


   
}
