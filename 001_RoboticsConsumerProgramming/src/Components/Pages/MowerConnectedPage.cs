/*
 * Drives the check of a connected mower and shows its progress. Initialization starts the
 * keep-alive and battery watchers and launches CheckMowerAsync on the thread pool. That method
 * walks Status through its waiting steps and ends in one result state. Every write to Status
 * schedules a re-render. BuildRenderTree maps each status to its view, and embeds UpdateMowerPage
 * with the downloaded bundle when an update is available. Retry reruns the check with the same
 * token, which Dispose cancels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// Page of a connected mower. It keeps the connection alive, watches the battery, reads the
    /// mower info, looks the model up in the catalog, downloads the latest bundle and runs its
    /// firmware check, showing each step; an available update opens UpdateMowerPage.
    /// </summary>
    [Route("/connected")]
    public class MowerConnectedPage : ComponentBase, IDisposable
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every run of the check. Once it is cancelled in Dispose, any later run gets an
        /// already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        private ConnectedMowerStatus _status = ConnectedMowerStatus.CollectingDeviceInfo;
        /// <summary>
        /// Set by the first step of each run and read by the disconnect button and the embedded
        /// update page.
        /// </summary>
        private MowerInfo? _mowerInfo;
        /// <summary>
        /// Path of the downloaded bundle, passed to CheckFirmwareService and to UpdateMowerPage.
        /// </summary>
        private string? _bundlePath;
        /// <summary>
        /// Kept across retries, so a rerun shows the previous picture until a new one is fetched.
        /// </summary>
        private string? _imageSource;

        [Inject]
        private AlleZoService AlleZoService { get; set; }

        [Inject]
        private CatalogService CatalogService { get; set; }

        [Inject]
        private BundleService BundleService { get; set; }

        [Inject]
        private CheckFirmwareService CheckFirmwareService { get; set; }

        [Inject]
        private MediaService MediaService { get; set; }

        [Inject]
        private KeepAliveService KeepAliveService { get; set; }

        [Inject]
        private BatteryWatchService BatteryWatchService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        /// <summary>
        /// Set from the background check, so the setter re-renders through InvokeAsync.
        /// </summary>
        public ConnectedMowerStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                InvokeAsync(StateHasChanged);
            }
        }

        protected override Task OnInitializedAsync()
        {
            // Started before the check, so the connection is held and the battery watched while
            // the check runs.
            KeepAliveService.Start();
            BatteryWatchService.Start();
            // Not awaited: the page renders its first status right away, and the task reports
            // progress through Status.
            _ = Task.Run(() => CheckMowerAsync(_cancellationTokenSource.Token));

            return base.OnInitializedAsync();
        }

        private async Task CheckMowerAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Set again so that a retry first shows the collecting state.
                Status = ConnectedMowerStatus.CollectingDeviceInfo;
                _mowerInfo = await AlleZoService.GetMowerInfoAsync();
                // Without the catalog, nothing is known about the model: it counts as no firmware
                // found.
                if (_mowerInfo == null || !await CatalogService.LoadCatalogAsync(cancellationToken))
                {
                    Status = ConnectedMowerStatus.FailedToDownloadFirmware;
                    return;
                }

                // An unsupported type and variant stops the check before any image or bundle is
                // fetched.
                if (!CatalogService.IsDeviceSupported(_mowerInfo.DeviceType, _mowerInfo.DeviceVariant))
                {
                    Status = ConnectedMowerStatus.DeviceNotSupported;
                    return;
                }

                // The image is fetched before Status changes, so the searching view already
                // renders with it.
                _imageSource = await MediaService.GetProductImageSasUri(_mowerInfo.DeviceType, _mowerInfo.DeviceVariant, cancellationToken);
                Status = ConnectedMowerStatus.SearchingForFirmware;
                // A null path means no bundle was obtained.
                _bundlePath = await BundleService.DownloadLatestBundleAsync(_mowerInfo, cancellationToken);
                if (_bundlePath == null)
                {
                    Status = ConnectedMowerStatus.FailedToDownloadFirmware;
                    return;
                }

                // Runs synchronously on this background thread. Its result picks the final state:
                // Failed is checked first, then FirmwareNeedUpdate, otherwise up to date.
                var result = CheckFirmwareService.RunBundle(_bundlePath, cancellationToken);
                Status = result.Failed ? ConnectedMowerStatus.FailedToDownloadFirmware
                    : result.FirmwareNeedUpdate ? ConnectedMowerStatus.FirmwareUpdateAvailable
                    : ConnectedMowerStatus.FirmwareUpToDate;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to check the connected mower");
                // Any exception, a cancellation exception included, ends in the failed state with
                // its Retry button.
                Status = ConnectedMowerStatus.FailedToDownloadFirmware;
            }
        }

        private void Retry()
        {
            // Started the same way as the first check and not awaited.
            _ = Task.Run(() => CheckMowerAsync(_cancellationTokenSource.Token));
        }

        private void NavigateToDisconnectPage()
        {
            // Reachable only from the up-to-date view. The check reaches that view only after
            // _mowerInfo was read and found supported, so it is not null here.
            var mediaIndex = CatalogService.GetMediaIndex(_mowerInfo.DeviceType, _mowerInfo.DeviceVariant);
            var modelName = CatalogService.GetModelName(_mowerInfo.DeviceType, _mowerInfo.DeviceVariant);
            NavigationService.NavigateTo($"/instructions/{InstructionType.Disconnect}/{mediaIndex}/1?modelname={Uri.EscapeDataString(modelName)}");
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-div");
            if (!string.IsNullOrEmpty(_imageSource))
            {
                builder.OpenElement(2, "img");
                builder.AddAttribute(3, "class", "product-image");
                builder.AddAttribute(4, "src", _imageSource);
                builder.CloseElement();
            }

            // Each status has its own view, and the two waiting states share the spinner.
            switch (Status)
            {
                case ConnectedMowerStatus.CollectingDeviceInfo:
                case ConnectedMowerStatus.SearchingForFirmware:
                    builder.AddMarkupContent(5, Status == ConnectedMowerStatus.CollectingDeviceInfo
                        ? "<h1>Mower connected</h1>\n<h3>Collecting mower information...</h3>\n"
                        : "<h1>Mower connected</h1>\n<h3>Searching for firmware...</h3>\n");
                    builder.OpenComponent<SpinnerComponent>(6);
                    builder.CloseComponent();
                    break;

                case ConnectedMowerStatus.DeviceNotSupported:
                    builder.AddMarkupContent(7, "<span class=\"icon info-icon\" style=\"color:#dc3545; font-size:8rem\">&#xe926;</span>\n<h1>Not supported</h1>\n<h3>This mower can not be updated with this application</h3>");
                    break;

                case ConnectedMowerStatus.FailedToDownloadFirmware:
                    builder.AddMarkupContent(8, "<span class=\"icon info-icon\" style=\"color:#dc3545; font-size:8rem\">&#xe926;</span>\n<h1>Failed to get firmware</h1>\n");
                    builder.OpenElement(9, "button");
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Retry));
                    builder.AddContent(11, "Retry");
                    builder.CloseElement();
                    break;

                case ConnectedMowerStatus.FirmwareUpToDate:
                    builder.AddMarkupContent(12, "<span class=\"icon info-icon\" style=\"color:#198754; font-size:8rem\">&#xe930;</span>\n<h1>Your mower is up to date</h1>\n");
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "style", "color:grey; font-size: 1rem; margin-bottom: 20px;");
                    builder.AddContent(15, _mowerInfo?.SoftwarePackageVersion);
                    builder.CloseElement();
                    builder.OpenElement(16, "button");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage));
                    builder.AddContent(18, "Disconnect");
                    builder.CloseElement();
                    break;

                case ConnectedMowerStatus.FirmwareUpdateAvailable:
                    // The update flow is rendered inside this page rather than navigated to, so
                    // this page stays mounted and its Dispose does not run while the update is
                    // shown.
                    builder.OpenComponent<UpdateMowerPage>(19);
                    builder.AddAttribute(20, nameof(UpdateMowerPage.BundlePath), _bundlePath);
                    builder.AddAttribute(21, nameof(UpdateMowerPage.MowerInfo), _mowerInfo);
                    builder.AddAttribute(22, nameof(UpdateMowerPage.ImageSource), _imageSource);
                    builder.CloseComponent();
                    break;
            }

            builder.CloseElement();
        }
    }
}
