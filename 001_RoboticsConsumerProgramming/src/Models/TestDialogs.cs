/*
 * Implements ITestDialogs with no user interaction at all. Dismiss and show-instruction methods do
 * nothing, and every conditional instruction and input dialog reports success at once, either
 * directly or through a completed task. None of the condition delegates passed in is ever invoked,
 * so a script waiting on a device condition continues immediately.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.Linking;

namespace Robotics.ConsumerProgramming.Models
{
    // Class Intended to Mock DialogHandler, without impelmenting multiple interfaces
    public class TestDialogs : ITestDialogs
    {
        public TestDialogs()
        {
        }

        public void DismissDialog()
        {
        }

        public void DismissDialog(bool wasCanceled)
        {
        }

        public void DismissInputDialog(object returnValue)
        {
        }

        public bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title,
            string description)
        {
            // Returns true without reading the device or waiting for waitForValue, so the caller
            // treats the condition as already met.
            return true;
        }

        public bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title,
            string description, INode node)
        {
            return true;
        }

        public bool ShowConditionalInstruction(string ralretraString, string ralretraResponseName, Condition condition, object waitForValue, string title,
            string description, string mediaResource)
        {
            return true;
        }

        /// <summary>
        /// conditionalDelegate is never called, so any checks or side effects inside it do not
        /// happen.
        /// </summary>
        public bool ShowConditionalInstructionWithCallback(string title, string description, Func<bool> conditionalDelegate)
        {
            return true;
        }

        public bool ShowConditionalInstructionWithCallback(string title, string description, Func<bool> conditionalDelegate,
            string mediaResource)
        {
            return true;
        }

        /// <summary>
        /// No progress of any ProgressType is displayed; the method simply reports success.
        /// </summary>
        public bool ShowConditionalInstructionWithCallbackAndProgress(
            string title, 
            string description, 
            Func<bool> conditionalDelegate, 
            ProgressType progressType)
        {
            return true;
        }

        public bool ShowConditionalInstructionWithCallbackAndProgress(
            string title, 
            string description, 
            Func<bool> conditionalDelegate, 
            ProgressType progressType, 
            string mediaResource)
        {
            return true;
        }
        
        /// <summary>
        /// Returns an already completed task, so an await resumes immediately and the asynchronous
        /// delegate never runs.
        /// </summary>
        public Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(
            string title, 
            string description, 
            Func<Task<bool>> conditionalDelegate, 
            ProgressType progressType)
        {
            return Task.FromResult(true);
        }
        
        public Task<bool> ShowConditionalInstructionWithCallbackAndProgressAsync(
            string title, 
            string description, 
            Func<Task<bool>> conditionalDelegate, 
            ProgressType progressType, 
            string mediaResource)
        {
            return Task.FromResult(true);
        }

        public Task<bool> ShowConditionalInstructionWithCallbackAsync(
            string title, 
            string description, 
            Func<Task<bool>> conditionalDelegate)
        {
            return Task.FromResult(true);
        }

        public Task<bool> ShowConditionalInstructionWithCallbackAsync(
            string title, 
            string description, 
            Func<Task<bool>> conditionalDelegate, 
            string mediaResource)
        {
            return Task.FromResult(true);
        }

        public object ShowInputDialog(string title, string description)
        {
            // Hands back a boxed true as the entered value, so a caller expecting text or a number
            // from the dialog receives a bool.
            return true;
        }

        public object ShowInputDialog(string title, string description, string mediaResource)
        {
            return true;
        }

        /// <summary>
        /// Shows nothing and returns immediately.
        /// </summary>
        public void ShowInstruction(string title, string description)
        {
        }

        public void ShowInstruction(string title, string description, string mediaResource)
        {
        }
    }
}
