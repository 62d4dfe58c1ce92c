/*
 * Declares the data types passed around test-suite runs: event arguments for completion, script
 * errors and script start, a numeric summary of results, and a holder pairing a string with a
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Modules;
using IronPython.Runtime;
using JalveLor.Interfaces;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Newtonsoft.Json;
using NLog;
using JalveLor.Statistics;

namespace JalveLor.TestSuite
{
    public class TestSuiteCompletedArgs
    {
        public IStatistics Statistics { set; get; }
    }

    public class TestSuiteScriptErrorArgs
    {
        public string Message
        {
            get;
            set;
        }
    }

    public class TestSuiteScriptStartedArgs
    {
        public TestSuiteScriptStartedArgs(string scriptFileName)
        {
            ScriptFileName = scriptFileName;
        }

        public string ScriptFileName { get; }
    }

    public class TestSummary
    {
        public int NumberOfTests { get; set; }
        public int NumberOfFailedTests { get; set; }
        public int NumberOfSuccessfulTests { get; set; }
        public int NumberOfSkippedTests { get; set; }
        public DateTime DateTime { get; set; }
        public int Duration { get; set; }
    }

    class TestUnquotedString
    {
        private readonly object _actualValue;

        public TestUnquotedString(string internalString, object actualValue)
        {
            InternalString = internalString;
            _actualValue = actualValue;
        }

        public string InternalString { get;  }

        /// <summary>
        /// Any collection other than a string yields InternalString instead of the value. For
        /// example, a list gives its InternalString, while a string or a number gives the value
        /// itself.
        /// </summary>
        public object ActualValue
        {
            get
            {
                if(_actualValue is IEnumerable && !(_actualValue is string))
                {
                    return InternalString;
                }
                return _actualValue;
            }
        }
    }
}
