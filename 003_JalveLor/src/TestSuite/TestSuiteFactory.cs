/*
 * Listens to its parent suite, and when that suite completes or reports a script error, aborts any
 * held execution handle and clears it.
 */
using JetBrains.Annotations;

namespace JalveLor.TestSuite
{
    [UsedImplicitly]
    public class TestSuiteFactory
    {
        private TestExecutionHandle _executingSuite;

        public TestSuiteFactory(TestSuite parent)
        {
            // The handlers stay subscribed for the parent's lifetime, because nothing here
            // unsubscribes them.
            parent.TestSuiteDidComplete += ParentTestSuiteDidComplete;
            parent.ScriptError += ParentScriptError;
        }

        private void ParentScriptError(object sender, TestSuiteScriptErrorArgs e)
        {
            // The null check makes repeated events safe once the handle has been cleared.
            if(_executingSuite != null)
            {
                _executingSuite.Abort();
                _executingSuite = null;
            }
        }

        private void ParentTestSuiteDidComplete(object sender, TestSuiteCompletedArgs e)
        {
            if(_executingSuite != null)
            {
                _executingSuite.Abort();
                _executingSuite = null;
            }
        }

    }
}
