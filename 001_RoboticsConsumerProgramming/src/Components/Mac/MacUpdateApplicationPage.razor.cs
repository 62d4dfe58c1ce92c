/*
 * Page at /mac-update-available that downloads a new installer and then lets the user quit. It
 * renders one of three views: a Download button, a spinner while downloading, or a downloaded
 * message with a Close button. DownloadInstallation sets the downloading flag, awaits the update
 * manager's download and stores its boolean result. Both flag setters queue a re-render on every
 * assignment, so each step shows at once. When the download returns false, the page falls back to
 * the Download view and the user can try again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Managers.Mac;

namespace Robotics.ConsumerProgramming.Components.Mac
{
    [Route("/mac-update-available")]
    public class MacUpdateApplicationPage : ComponentBase
    {
        [Inject]
        private MacUpdateManager UpdateManager { get; set; }

        private bool _installationDownloaded = false;
        private bool _isDownloading = false;

        /// <summary>
        /// Unlike a change-checked setter, this re-renders even when the value is unchanged.
        /// </summary>
        private bool InstallationDownloaded
        {
            get => _installationDownloaded;
            set
            {
                _installationDownloaded = value;
                InvokeAsync(StateHasChanged);
            }
        }

        private bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                _isDownloading = value;
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Bound as a click handler. The spinner shows first; then the awaited result picks the
        /// next view, where true leads to Close and false back to Download.
        /// </summary>
        private async void DownloadInstallation()
        {
            IsDownloading = true;
            // Both flags change across the await, so the page shows the spinner until the download
            // task finishes.
            InstallationDownloaded = await UpdateManager.DownloadUpdateFileAsync();
            IsDownloading = false;
        }

        private void CloseApplication()
        {
            // Ends the whole process at once with exit code 0.
            Environment.Exit(0);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"header\"></div>\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-div");

            // The downloading branch is tested first, so the spinner shows while a download runs.
            if (IsDownloading)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "height:401.59px; display:flex; flex-direction:column; justify-content: center");
                builder.OpenComponent<SpinnerComponent>(5);
                builder.CloseComponent();
                builder.AddMarkupContent(6, "\n");
                builder.AddMarkupContent(7, "<h3>Downloading...</h3>");
                builder.CloseElement();
            }
            else if (InstallationDownloaded)
            {
                builder.AddMarkupContent(8, "<span class=\"icon info-icon\" style=\"color:#198754; font-size:8rem\">&#xe930;</span>\n");
                builder.AddMarkupContent(9, "<h1>Robotics Mower Upgrade.pkg has been downloaded to your Downloads folder</h1>\n");
                builder.AddMarkupContent(10, "<h3>Please close the application and install the new version</h3>\n");
                builder.OpenElement(11, "button");
                // The Close button's handler exits the application.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseApplication));
                builder.AddContent(13, "Close");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(14, "<span class=\"icon info-icon\" style=\"color:#0d6efd; font-size:8rem\">&#xe94f;</span>\n");
                builder.AddMarkupContent(15, "<h1>New application version is available!</h1>\n");
                builder.AddMarkupContent(16, "<h3>Press \"Download\" button to start downloading latest version</h3>\n");
                builder.OpenElement(17, "button");
                // Each click starts a new download through DownloadInstallation.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadInstallation));
                builder.AddContent(19, "Download");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
