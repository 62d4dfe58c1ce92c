/*
 * Reads the mower's PIN code once, when the component initializes, and shows it beside the serial
 * number the parent passes in. A spinner shows until the read completes. A failed read is logged
 * and, like an empty code, produces a could-not-read message. The Back button calls the action
 * supplied by the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Managers;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    /// <summary>
    /// Shows the PIN code read from the connected mower. The page that opens it passes the action
    /// that closes it again.
    /// </summary>
    public class RetrievePinCodePage : ComponentBase
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private bool _isLoading = true;
        private string? _pinCode;

        /// <summary>
        /// Only displayed; the PIN read does not use it.
        /// </summary>
        [Parameter]
        public uint SerialNumber { get; set; }

        /// <summary>
        /// Invoked by Back. If the parent passes none, Back does nothing.
        /// </summary>
        [Parameter]
        public Action NavigateBackFromPageAction { get; set; }

        [Inject]
        private AlleZoService AlleZoService { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The read is awaited inside the try, so a failure leaves _pinCode null instead of
                // breaking initialization.
                _pinCode = await AlleZoService.GetPinSecurityCodeAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to read the PIN code");
            }
            // Cleared after the try, so the spinner ends whether the read worked or threw.
            _isLoading = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-div");
            builder.AddMarkupContent(2, "<h1>PIN-code</h1>\n");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "style", "color:grey; font-size: 1rem; margin-bottom: 20px;");
            builder.AddContent(5, "Serial number: ");
            builder.AddContent(6, SerialNumber);
            builder.CloseElement();

            if (_isLoading)
            {
                builder.OpenComponent<SpinnerComponent>(7);
                builder.CloseComponent();
            }
            else if (string.IsNullOrEmpty(_pinCode))
            {
                // A null code from a failed read and an empty code both end here.
                builder.AddMarkupContent(8, "<h3>The PIN-code could not be read from the mower</h3>");
            }
            else
            {
                builder.OpenElement(9, "h1");
                builder.AddAttribute(10, "class", "pin-code");
                builder.AddContent(11, _pinCode);
                builder.CloseElement();
            }

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateBackFromPageAction?.Invoke()));
            builder.AddContent(14, "Back");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
