/*
 * Pages through the picture steps of one instruction type for one media group. On each parameter
 * set it fetches the media packet for MediaIndex. Counting the keys prefixed with the type gives
 * the step count, and the current step's picture is shown. Back and Next navigate to the same
 * route with Step one lower or higher, so moving between steps re-runs the parameter load. At the
 * ends, Back leaves through NavigationService and Next finishes; for disconnection, finishing
 * replaces the page content with a final message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// Shows one step of the connection or disconnection instructions of a model, with the
    /// picture the media packet holds under "{InstructionType}_{step}" (e.g. "Disconnect_2").
    /// Finishing the disconnect instructions sends ReadyToDisconnectDeviceMessage.
    /// </summary>
    [Route("/instructions/{InstructionType}/{MediaIndex:int}/{Step:int}")]
    public class InstructionsPage : ComponentBase
    {
        /// <summary>
        /// Maps "{type}_{step}" names to picture URIs. It is null before the first load or when no
        /// packet comes back.
        /// </summary>
        private Dictionary<string, Uri>? _mediaPacket;
        /// <summary>
        /// Cleared after the first fetch and never set again, so later steps render with the
        /// previous packet until the new one arrives.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Once true, BuildRenderTree shows only the final disconnect message, with no buttons.
        /// </summary>
        private bool _readyToDisconnect = false;

        /// <summary>
        /// The enum member's name, as UpdateMowerPage writes it into the route.
        /// </summary>
        [Parameter]
        public string InstructionType { get; set; }

        [Parameter]
        public int MediaIndex { get; set; }

        [Parameter]
        public int Step { get; set; }

        [SupplyParameterFromQuery(Name = "modelname")]
        public string? ModelName { get; set; }

        [Inject]
        private MediaService MediaService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        /// <summary>
        /// Parsed case-insensitively on each use. A route value that names no member makes
        /// Enum.Parse throw.
        /// </summary>
        private Enums.InstructionType Type => Enum.Parse<Enums.InstructionType>(InstructionType, true);

        /// <summary>
        /// Counts the keys with the type prefix. A packet holding Connection_1, Connection_2,
        /// Connection_3 and Disconnect_1 gives 3 for Connection, and no packet gives 0.
        /// </summary>
        private int StepCount => _mediaPacket?.Keys.Count(k => k.StartsWith($"{Type}_")) ?? 0;

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter change, step navigation included, and the fetch cannot be
            // cancelled.
            _mediaPacket = await MediaService.GetMediaPacket(MediaIndex, CancellationToken.None);
            _isLoading = false;
        }

        private void NavigateToStep(int step)
        {
            // Writes the parsed type's name into the route and keeps the model name, which becomes
            // an empty string when none was given.
            NavigationService.NavigateTo($"/instructions/{Type}/{MediaIndex}/{step}?modelname={Uri.EscapeDataString(ModelName ?? string.Empty)}");
        }

        /// <summary>
        /// The connection instructions end on the home page, which waits for the mower; the
        /// disconnect instructions end by letting the mower go.
        /// </summary>
        private void Finish()
        {
            if (Type == Enums.InstructionType.Disconnect)
            {
                WeakReferenceMessenger.Default.Send(new ReadyToDisconnectDeviceMessage());
                _readyToDisconnect = true;
            }
            else
            {
                NavigationService.NavigateTo(NavigationUriHelper.HomePage);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-div");
            if (_readyToDisconnect)
            {
                builder.AddMarkupContent(2, "<span class=\"icon info-icon\" style=\"color:#198754; font-size:8rem\">&#xe930;</span>\n<h1>You can now disconnect your mower</h1>\n<h3>Close the application when you are done</h3>");
                builder.CloseElement();
                return;
            }

            builder.OpenElement(3, "h1");
            builder.AddContent(4, Type == Enums.InstructionType.Connection ? "Connect your mower " : "Disconnect your mower ");
            builder.AddContent(5, ModelName);
            builder.CloseElement();

            if (_isLoading)
            {
                builder.OpenComponent<SpinnerComponent>(6);
                builder.CloseComponent();
            }
            else if (_mediaPacket != null && _mediaPacket.TryGetValue($"{Type}_{Step}", out var image))
            {
                builder.OpenElement(7, "h3");
                builder.AddContent(8, $"Step {Step} of {StepCount}");
                builder.CloseElement();
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "class", "instruction-image");
                builder.AddAttribute(11, "src", image.ToString());
                builder.CloseElement();
            }
            else
            {
                // Reached when there is no packet or it has no picture for this type and step. For
                // example, Step 4 lands here when only three steps exist; the buttons still
                // render.
                builder.AddMarkupContent(12, "<h3>No instructions found for this model</h3>");
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "instruction-buttons");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // From step 1, Back leaves the instructions and returns to the page that opened
                // them.
                if (Step > 1) NavigateToStep(Step - 1); else NavigationService.NavigateBack();
            }));
            builder.AddContent(17, "Back");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // With StepCount 0 the first step already counts as the last, so the button reads
                // Done and calls Finish.
                if (Step < StepCount) NavigateToStep(Step + 1); else Finish();
            }));
            builder.AddContent(20, Step < StepCount ? "Next" : "Done");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
