/*
 * Contract for a disposable test runner that holds a list of test cases and the current one,
 * exposes run flags (Running, Completed, TestTerminated, CanTestBeTerminated), and offers
 * assertion helpers that each take a description, an optional name and a visibility flag. Callers
 * can also pass, fail, terminate or exit a test, show a manual verification, send commands through
 * SafeSend, and call Begin, End, ExecuteBundle and Clear.
 */
using System;
using System.Collections.Generic;
using JalveLor.Linking;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.TestSuite
{
    public interface ITestRunner : IDisposable
    {
        TestCase CurrentTestCase { get; }
        
        List<TestCase> TestCases { get; }
        
        bool Completed { get; set; }
        
        bool TestTerminated { get; set; }
        
        bool CanTestBeTerminated { get; set; }
        
        bool Running { get; }

        void AcknowledgeTerminated();
        
        void DismissDialog(bool passed, string testDescription, string uniqueName = "");
        
        void Exit(string exitDescription);
        
        void ShowManualVerification(string title, string description, string name, bool visible);
        /// <summary>
        /// This overload adds a media resource to the manual verification.
        /// </summary>
        void ShowManualVerification(string title, string description, string name, bool visible, string mediaResource);

        /// <summary>
        /// Range checks have long and double overloads, so an integer reading binds to the long
        /// overload and is compared without conversion to floating point.
        /// </summary>
        void AreInRange(long value, long min, long max, string description, string name = "", bool visible = true);
        void AreInRange(double value, double min, double max, string description, string name = "", bool visible = true);
        
        void AreNotInRange(long value, long min, long max, string description, string name = "", bool visible = true);
        void AreNotInRange(double value, double min, double max, string description, string name = "", bool visible = true);
        
        void AreGreaterThan(long value, long comparedTo, string description, string name = "", bool visible = true);
        void AreGreaterThan(double value, double comparedTo, string description, string name = "", bool visible = true);
        
        void AreLessThan(long value, long comparedTo, string description, string name = "", bool visible = true);
        void AreLessThan(double value, double comparedTo, string description, string name = "", bool visible = true);
        
        /// <summary>
        /// T is inferred from both arguments, so expected and actual must share one type.
        /// </summary>
        void AreEqual<T>(T expected, T actual, string description, string name = "", bool visible = true);
        /// <summary>
        /// Floating-point equality takes an extra delta argument instead of using the generic
        /// overload.
        /// </summary>
        void AreEqual(double expected, double actual, double delta, string description, string name = "", bool visible = true);
        
        void AreNotEqual<T>(T notExpected, T actual, string description, string name = "", bool visible = true);
        void AreNotEqual(double notExpected, double actual, double delta, string description, string name = "", bool visible = true);
        
        void Fail(string message, string name = "");
        
        void Pass(string message, string name = "");

        /// <summary>
        /// Sends a command with retries and uses the default device when alleZo is null, and
        /// retryOn limits retries to that single result.
        /// </summary>
        RalretraElement SafeSend(string command, int timeout, IAlleZo alleZo = null, int attempts = 1, ResponseResult? retryOn = null);
        
        INode SafeGetNode(string nodeName);
        
        void Terminate(string message);
        
        void Begin();
        
        void End();
        
        void ExecuteBundle(string bundle);
        
        void Clear();
    }
}
