/*
 * Shows the application version and a connection status line in a bar, driven by messages from the
 * weak-reference messenger rather than by parameters. OnInitializedAsync registers three handlers:
 * two toggle a firmware-update flag, and the third maps each connection status message to a
 * display text. Setting that text re-renders only when it actually changes, and the render picks
 * the icon by comparing that text with "Connected". Dispose unregisters the same three message
 * types for this instance.
 */
namespace Robotics.ConsumerProgramming.Components.Layout
{
    using CommunityToolkit.Mvvm.Messaging;
    using CommunityToolkit.Mvvm.Messaging.Messages;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Robotics.ConsumerProgramming.Interfaces;
    using Robotics.ConsumerProgramming.Messages;
    using JalveLor.AlleZo;

    public class StatusBarComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shown until the first connection status message arrives; the icon choice compares
        /// against the exact text "Connected", so the texts set below must match it.
        /// </summary>
        private string _connectionStatusText = "Not Connected";
        /// <summary>
        /// While true, every connection status message is shown as "Connected".
        /// </summary>
        private bool _isFirmwareUpdateStarted = false;

        /// <summary>
        /// Read on every render to fill in the version span.
        /// </summary>
        [Inject]
        private IApplicationUpdateManager UpdateManager { get; set; }

        private string ConnectionStatusText
        {
            get => _connectionStatusText;
            set
            {
                // Equal values skip the re-render, so repeated identical status messages cost
                // nothing.
                if (_connectionStatusText != value)
                {
                    _connectionStatusText = value;
                    // InvokeAsync runs StateHasChanged on the component's dispatcher; the returned
                    // task is not awaited.
                    InvokeAsync(StateHasChanged);
                }
            }
        }

        protected override Task OnInitializedAsync()
        {
            // Passing this as recipient means the handler receives the component itself as its
            // first argument.
            WeakReferenceMessenger.Default.Register<StatusBarComponent, AlleZoConnectionStatusMessage>(this, OnAlleZoConnectionStatusChanged);
            WeakReferenceMessenger.Default.Register<StatusBarComponent, FirmwareUpdateStartedMessage>(this, OnFirmwareUpdateStarted);
            WeakReferenceMessenger.Default.Register<StatusBarComponent, FirmwareUpdateEndedMessage>(this, OnFirmwareUpdateEnded);

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Only clears the flag and does not re-render, so the bar changes at the next connection
        /// status message.
        /// </summary>
        private void OnFirmwareUpdateEnded(StatusBarComponent recipient, FirmwareUpdateEndedMessage message)
        {
            _isFirmwareUpdateStarted = false;
        }

        /// <summary>
        /// Like the end handler, this has no visible effect until the next connection status
        /// message.
        /// </summary>
        private void OnFirmwareUpdateStarted(StatusBarComponent recipient, FirmwareUpdateStartedMessage message)
        {
            _isFirmwareUpdateStarted = true;
        }

        /// <summary>
        /// Each Unregister removes this recipient's handler for one message type, undoing the three
        /// registrations.
        /// </summary>
        public void Dispose()
        {
            WeakReferenceMessenger.Default.Unregister<AlleZoConnectionStatusMessage>(this);
            WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<FirmwareUpdateEndedMessage>(this);
        }

        private void OnAlleZoConnectionStatusChanged(StatusBarComponent recipient, AlleZoConnectionStatusMessage message)
        {
            // The flag takes priority over the message: during an update even a Pending status is
            // shown as "Connected".
            if(_isFirmwareUpdateStarted)
            {
                ConnectionStatusText = "Connected";
            }
            else
            {
                // Pending and Connected have their own text. Any other status shows
                // "Not Connected".
                switch(message.Status)
                {
                    case AlleZoConnectionStatus.Pending:
                        ConnectionStatusText = "Connection Pending";
                        break;

                    case AlleZoConnectionStatus.Connected:
                        ConnectionStatusText = "Connected";
                        break;

                    default:
                        ConnectionStatusText = "Not Connected";
                        break;
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "status-bar-container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "status-bar-content");

            builder.OpenElement(4, "span");
            builder.AddContent(5, "Version: ");
            // The version is fetched again on each render, not cached.
            builder.AddContent(6, UpdateManager.GetApplicationVersion());
            builder.CloseElement();

            builder.AddMarkupContent(7, "\n");

            builder.OpenElement(8, "span");
            // Picks one of two icon glyphs, one for exactly "Connected" and one for every other
            // text.
            var iconGlyph = ConnectionStatusText == "Connected" ? "&#xe9ed;" : "&#xe9ee;";
            builder.AddMarkupContent(9, $"<span class=\"icon\">{iconGlyph} </span>");
            builder.AddContent(10, ConnectionStatusText);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
