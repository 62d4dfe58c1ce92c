/*
 * Root component of every window. At initialization it registers for LowBatteryMessage and turns
 * each report into navigation to the low battery page. After the first render it asks the update
 * manager once for a newer app version and logs any failure. Rendering places every matched route
 * in a RouteView inside MainLayout.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Robotics.ConsumerProgramming.Components.Layout;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;

namespace Robotics.ConsumerProgramming.Components
{
    /// <summary>
    /// The app window: routes every page into MainLayout. Once per window it starts tracking the
    /// internet connection, checks for a newer app and leads a low battery warning to its page.
    /// </summary>
    public class Routes : ComponentBase, IDisposable
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        [Inject]
        private IApplicationUpdateManager UpdateManager { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        /// <summary>
        /// Injected so it is created with the window and tracks the connection from the start.
        /// </summary>
        [Inject]
        private InternetAccessService InternetAccessService { get; set; }

        protected override void OnInitialized()
        {
            // Registered for the window's lifetime and unregistered in Dispose. The handler can
            // run off the render thread.
            WeakReferenceMessenger.Default.Register<Routes, LowBatteryMessage>(this, OnLowBattery);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render checks, so the update check runs once per window.
            if (!firstRender) return;
            try
            {
                await UpdateManager.CheckForUpdate();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to check for an application update");
            }
        }

        private void OnLowBattery(Routes recipient, LowBatteryMessage message)
        {
            _logger.Warn($"Low battery: {message.BatteryLevel}%");
            // The level is logged, then navigation is marshalled through InvokeAsync so it runs on
            // the renderer's context.
            InvokeAsync(() => NavigationService.NavigateTo(NavigationUriHelper.LowBatteryPage));
        }

        public void Dispose()
        {
            WeakReferenceMessenger.Default.Unregister<LowBatteryMessage>(this);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
            // Found wraps each matched page in MainLayout as its default layout.
            builder.AddAttribute(2, nameof(Router.Found), (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => b =>
            {
                b.OpenComponent<RouteView>(0);
                b.AddAttribute(1, nameof(RouteView.RouteData), routeData);
                b.AddAttribute(2, nameof(RouteView.DefaultLayout), typeof(MainLayout));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
