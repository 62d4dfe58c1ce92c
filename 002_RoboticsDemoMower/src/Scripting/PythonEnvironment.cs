/*
 * Runs a Python file through IronPython, exposing the DemoMower and a logger named after the file
 * as the globals demoMower and logger. Each call builds a fresh engine and scope, so no script
 * state carries into the next run.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using NLog;

namespace Robotics.DemoMower.Scripting
{
    public class PythonEnvironment : IDisposable
    {
        private readonly Logger _logger;
        private readonly DemoMower _demoMower;

        public PythonEnvironment(DemoMower demoMower)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _demoMower = demoMower;
        }

        public void ExecutePythonFile(string filePath)
        {
            var name = Path.GetFileName(filePath);
            var scriptLogger = LogManager.GetLogger(name);

            var pythonEngine = Python.CreateEngine();
            var scope = pythonEngine.CreateScope();
            scope.SetVariable("demoMower", _demoMower);
            scope.SetVariable("logger", scriptLogger);

            try
            {
                _logger.Info("Running script: " + name);
                pythonEngine.ExecuteFile(filePath, scope);
                _logger.Info("Script ended: " + name);
            }
            finally
            {
                // This runs even when the script throws, and the exception still reaches the
                // caller; "Script ended" is logged only when the script completes normally.
                scope.RemoveVariable("demoMower");
                scope.RemoveVariable("logger");
            }
        }

        public void Dispose()
        {
        }
    }
}
