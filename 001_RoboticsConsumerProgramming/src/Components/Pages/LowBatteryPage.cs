/*
 * Warning page that shows the low battery level and keeps it current. It starts from the level
 * BatteryWatchService stored, then takes the level from each LowBatteryMessage while registered,
 * re-rendering through InvokeAsync. Dispose unregisters it, and OK goes back to the previous page.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// Shown when BatteryWatchService reports a battery below 50%: the mower must be charged
    /// before its firmware is updated. The level shown is the one of the latest report: at first
    /// the one that opened the page.
    /// </summary>
    [Route("/lowbattery")]
    public class LowBatteryPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null hides the battery level line.
        /// </summary>
        private byte? _batteryLevel;

        [Inject]
        private NavigationService NavigationService { get; set; }

        [Inject]
        private BatteryWatchService BatteryWatchService { get; set; }

        protected override void OnInitialized()
        {
            _batteryLevel = BatteryWatchService.LowBatteryLevel;
            // Routes also listens for this message and navigates here, so a single report reaches
            // both.
            WeakReferenceMessenger.Default.Register<LowBatteryPage, LowBatteryMessage>(this, OnLowBattery);
        }

        private void OnLowBattery(LowBatteryPage recipient, LowBatteryMessage message)
        {
            _batteryLevel = message.BatteryLevel;
            // The messenger runs the handler on the sender's thread, so the re-render is
            // marshalled through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Stops further messages from updating a page that has already been disposed.
            WeakReferenceMessenger.Default.Unregister<LowBatteryMessage>(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-div");
            builder.AddMarkupContent(2, "<span class=\"icon info-icon\" style=\"color:#f15922; font-size:8rem\">&#xe919;</span>\n<h1>Low battery</h1>\n");
            if (_batteryLevel != null)
            {
                builder.OpenElement(3, "h3");
                builder.AddContent(4, $"Battery level: {_batteryLevel}%");
                builder.CloseElement();
            }
            builder.AddMarkupContent(5, "<h3>Charge the mower to at least 50% before updating its firmware</h3>\n");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigationService.NavigateBack));
            builder.AddContent(8, "OK");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
