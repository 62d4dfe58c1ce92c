/*
 * Sends display commands to one node through the shared SendHelper. Each setter fills a virtual
 * message template with a string value and reports success when the response is not marked failed.
 * Subclasses swap the templates and the ready-state check but keep this value encoding.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The display on the given node: backlight and test patterns.
    /// </summary>
    public class Display : NoCacheComponentBase, IDisplay
    {
        /// <summary>
        /// Backlight states are sent as text, so SetBackLightOn produces Display.SetBacklight(on:1)
        /// with the default template.
        /// </summary>
        private const string BackLightOnState = "1";
        private const string BackLightOffState = "0";

        public Display(SendHelper sendHelper, MowerNode displayNode) : base(sendHelper)
        {
            DisplayNode = displayNode;
            ComponentInfo = new DisplayComponent(displayNode, sendHelper);
        }

        public IComponentInfo ComponentInfo { get; }

        protected MowerNode DisplayNode { get; }

        /// <summary>
        /// An overriding template must keep exactly one {0} placeholder, because string.Format
        /// fills it with the state or pattern value.
        /// </summary>
        protected virtual string SetBackLightMessage => "Display.SetBacklight(on:{0})";

        protected virtual string TestPatternMessage => "Display.SetTestPattern(testPattern:{0})";

        public virtual Task<ReadyState> GetReadyState()
        {
            return Task.FromResult(ReadyState.Available);
        }

        public async Task<bool> SetBackLightOn()
        {
            return !(await SendHelper.ExecFunction(string.Format(SetBackLightMessage, BackLightOnState), DisplayNode)).Failed;
        }

        public async Task<bool> SetBackLightOff()
        {
            return !(await SendHelper.ExecFunction(string.Format(SetBackLightMessage, BackLightOffState), DisplayNode)).Failed;
        }

        public async Task<bool> SetTestPattern(DisplayTestPattern testPattern)
        {
            var message = string.Format(TestPatternMessage, GetTestPatternValue(testPattern));
            return !(await SendHelper.ExecFunction(message, DisplayNode)).Failed;
        }

        private static string GetTestPatternValue(DisplayTestPattern testPattern)
        {
            // An unlisted enum value throws before any message is sent; LightAllPixels, for
            // example, becomes 1 in the template.
            return testPattern switch
            {
                DisplayTestPattern.Normal => "0",
                DisplayTestPattern.LightAllPixels => "1",
                DisplayTestPattern.DimAllPixels => "2",
                DisplayTestPattern.LandelioLogo => "3",
                _ => throw new ArgumentOutOfRangeException(nameof(testPattern), testPattern, null)
            };
        }
    }
}
