/*
 * Contracts a test script works with. There are dialogs it can show, with and without media
 * resources and in async forms, and a script handler that loads and runs script files using the
 * device, console, dialogs, runner and other services given to Init. Samplers are built from a
 * command, an interval and a duration. Enums with explicit numeric values give the script
 * language, result and comparison condition.
 */
using System;
using System.Collections.Generic;
using JalveLor.Bundle;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.TestSuite;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraScripting;
using System.Threading.Tasks;
using JalveLor.Format;
using JalveLor.Cpms;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// Most calls come as a plain overload and one taking a mediaResource string; the conditional
    /// ones also have Task-returning Async forms.
    /// </summary>
    public interface ITestDialogs
    {
        void DismissDialog();
        /// <summary>
        /// Overload that also passes whether the dialog was canceled.
        /// </summary>
        void DismissDialog(bool wasCanceled);
        /// <summary>
        /// Dismisses an input dialog with a value given as object.
        /// </summary>
        void DismissInputDialog(object returnValue);
        void ShowInstruction(string title, string description);
        void ShowInstruction(string title, string description, string mediaResource);
        object ShowInputDialog(string title, string description);
        object ShowInputDialog(string title, string description, string mediaResource);
        /// <summary>
        /// ralretraResponseName picks the value in the response to ralretraString, which is compared with
        /// waitForValue using condition.
        /// </summary>
        bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title, string description);
        /// <summary>
        /// Same as the overload above, with an INode added.
        /// </summary>
        bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title, string description, INode node);
        bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title, string description, string mediaResource);
        /// <summary>
        /// The condition is a delegate that the dialog calls, in place of a ralretra command and
        /// response value.
        /// </summary>
        bool ShowConditionalInstructionWithCallback(string title, string description, Func<bool> conditionalDelegate);
        /// <summary>
        /// Async form: the delegate returns Task&lt;bool&gt;, and so does the method.
        /// </summary>
        Task<bool> ShowConditionalInstructionWithCallbackAsync(string title, string description, Func<Task<bool>> conditionalDelegate);
        bool ShowConditionalInstructionWithCallback(string title, string description, Func<bool> conditionalDelegate, string mediaResource);
        Task<bool> ShowConditionalInstructionWithCallbackAsync(string title, string description, Func<Task<bool>> conditionalDelegate, string mediaResource);
        /// <summary>
        /// Adds a ProgressType argument to the callback form.
        /// </summary>
        bool ShowConditionalInstructionWithCallbackAndProgress(string title, string description, Func<bool> conditionalDelegate, ProgressType progressType);
        Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(string title, string description, Func<Task<bool>> conditionalDelegate, ProgressType progressType);
        bool ShowConditionalInstructionWithCallbackAndProgress(string title, string description, Func<bool> conditionalDelegate, ProgressType progressType, string mediaResource);
        Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(string title, string description, Func<Task<bool>> conditionalDelegate, ProgressType progressType, string mediaResource);
    }

    /// <summary>
    /// Adds manual verification, yes-or-no, validated input, timed conditional and loading dialogs
    /// to ITestDialogs; TestRunner.ShowManualVerification calls it and records the bool it returns.
    /// </summary>
    public interface IExtendedTestDialogs : ITestDialogs
    {
        bool ShowManualVerification(string title, string description);
        bool ShowManualVerification(string title, string description, string mediaResource);
        bool ShowYesOrNoDialog(string title, string description);
        bool ShowYesOrNoDialog(string title, string description, string mediaResource);
        /// <summary>
        /// validateFunc receives the entered text and returns a sequence of objects.
        /// </summary>
        object ShowInputDialogWithValidation(string title, string description, Func<string, IEnumerable<object>> validateFunc);
        Task<object> ShowInputDialogWithValidationAsync(string title, string description, Func<string, IEnumerable<object>> validateFunc);
        object ShowInputDialogWithValidation(string title, string description, string mediaResource, Func<string, IEnumerable<object>> validateFunc);
        Task<object> ShowInputDialogWithValidationAsync(string title, string description, string mediaResource, Func<string, IEnumerable<object>> validateFunc);
        /// <summary>
        /// Limits the conditional wait by timeoutInSeconds and returns two bools as a tuple.
        /// </summary>
        Task<(bool, bool)> ShowConditionalInstructionWithCallbackAndTimeoutAsync(string title, string description, Func<Task<bool>> conditionalDelegate, int timeoutInSeconds, string mediaResource);
        Task ShowInstructionAsync(string title, string description);
        Task ShowInstructionAsync(string title, string description, string mediaResource);
        Task<bool> ShowManualVerificationAsync(string title, string description);
        Task<bool> ShowManualVerificationAsync(string title, string description, string mediaResource);
        void ShowLoadingDialog(string description);

    }

    /// <summary>
    /// Undefined is 0, so a default ScriptLanguage value is Undefined rather than Python.
    /// </summary>
    public enum ScriptLanguage
    {
        Undefined = 0,
        Python = 1
    }

    /// <summary>
    /// Ok is 0, so a default ScriptResult value is Ok.
    /// </summary>
    public enum ScriptResult
    {
        Ok = 0,
        Error = 1
    }

    /// <summary>
    /// Chooses the comparison in ShowConditionalInstruction; a default Condition value is Equal, at
    /// 0.
    /// </summary>
    public enum Condition
    {
        Equal = 0,
        NotEqual = 1,
        GreaterThen = 2,
        LessThen = 3
    }

    /// <summary>
    /// Init hands over the services, LoadScriptFile or LoadScriptFiles returns a
    /// ScriptExecutionResult, ExecuteMethod runs a method by name, and Terminate takes a message.
    /// ScriptError carries a string, ScriptTerminated carries no data, and the handler is
    /// disposable.
    /// </summary>
    public interface IRalretraScriptHandler : IDisposable
    {
        event EventHandler<string> ScriptError;
        event Action ScriptTerminated;
        IStatistics Statistics { get; set; }
        /// <summary>
        /// Write-only: the handler takes bundle metadata but exposes no getter for it.
        /// </summary>
        BundleMetadata BundleMetadata { set; }
        string WorkingDirectory { get; set; }
        Action<object, object, object, object> DebugInline { get; set; }
        /// <summary>
        /// Takes asserts keyed by string, plus global values keyed by name.
        /// </summary>
        void AddAsserts(Dictionary<string, IAssert> asserts, Dictionary<string, object> globals);
        ScriptExecutionResult LoadScriptFiles(List<string> files, IEnumerable<string> scriptArguments = null);
        ScriptExecutionResult LoadScriptFile(string file, IEnumerable<string> scriptArguments = null);
        void ExecuteMethod(string methodName);
        /// <summary>
        /// Has the same Action&lt;string&gt; shape as TestRunner.TerminateScript.
        /// </summary>
        void Terminate(string message);

        // Setup Scripting engine
        void Init(IEnumerable<string> references, 
                Dictionary<string, object> variables, 
                IAlleZo device, 
                IConsoleBuffer consoleBuffer, 
                ITestDialogs dialogs, 
                IFirmwareUpdate firmwareUpdate, 
                ITestRunner testRunner, 
                IRalretraUtils utils, 
                ILoginHandler loginHandler, 
                ISerialComPort serialComPort, 
                ISerialIO serialIo,
                ISamplers samplers, 
                IStatistics statistics, 
                ILinkHost host, 
                IntervalHandler intervals, 
                TestSuiteFactory testFactory, 
                CpmsScriptObject cpms = null, 
                JalveLor.Robotics.Diagnostics.IScriptDiagnostics scriptDiagnostics = null, 
                ILanguageSelector languageSelector = null, 
                bool debugEnabled = false, 
                RalretraFormatScriptObject ralretraFormatter = null);

        /// <summary>
        /// Returns another IRalretraScriptHandler, given a runner and a statistics object of its
        /// own.
        /// </summary>
        IRalretraScriptHandler Clone(ITestRunner runner, IStatistics statistics);

        // Variables
        void SetVariable(string name, object value);
    }
    /// <summary>
    /// Add builds a sampler for a ralretra command with an interval and a duration; the second
    /// overload names the device explicitly.
    /// </summary>
    public interface ISamplers
    {
        ISampler Add(string ralretraCommand, int interval, int duration);
        ISampler Add(string ralretraCommand, IAlleZo device, int interval, int duration);
    }

    /// <summary>
    /// Samples are read by parameter name: Average, Min, Max and Last give an object, and All gives
    /// a RalretraArgument array.
    /// </summary>
    public interface ISampler
    {
        bool IsDone { get; }
        int Interval { get; }
        object Average(string parameter);
        object Min(string parameter);
        object Max(string parameter);
        object Last(string parameter);
        RalretraArgument[] All(string parameter);
        void Stop();
    }
}
