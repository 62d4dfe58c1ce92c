/*
 * Runs one firmware update of a connected mower and shows its state. ProgrammingStatus works as
 * the page's state machine: NotStarted offers Update and Retrieve PIN-code, InProgress shows the
 * latest progress step, Failed offers retry or disconnect, and Completed shows the new version
 * with an OK button. UpdateMowerFirmwareAsync runs the test suite on the bundle in a background
 * task and sets the status from its pass flag. UpdateProgress events from FirmwareUpdateService
 * trigger re-renders and end the initial spinner. A separate flag replaces the whole page with the
 * PIN-code retrieval page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    public class UpdateMowerPage : ComponentBase
    {
        /// <summary>
        /// While true, the render shows only RetrievePinCodePage and none of the update views.
        /// </summary>
        private bool _showRetrievePinCodePage = false;

        /// <summary>
        /// Handed unchanged to the test suite as the thing to execute.
        /// </summary>
        [Parameter]
        public string BundlePath { get; set; }

        /// <summary>
        /// Supplies the serial number, the current version and the type and variant used for
        /// catalog lookups.
        /// </summary>
        [Parameter]
        public MowerInfo MowerInfo { get; set; }

        [Parameter]
        public string ImageSource { get; set; }

        [Inject]
        private TestSuiteService TestSuiteService { get; set; }

        [Inject]
        protected FirmwareUpdateService FirmwareUpdateService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        [Inject]
        private InternetAccessService InternetAccessService { get; set; }

        [Inject]
        private AlleZoService AlleZoService { get; set; }

        [Inject]
        private CatalogService CatalogService { get; set; }

        /// <summary>
        /// True from an update click until the first progress event; while true, InProgress shows a
        /// spinner instead of the progress bar. This setter does not re-render by itself.
        /// </summary>
        public bool IsLoading { get; set; } = false;

        /// <summary>
        /// Set only when the test suite passes, and read by the Completed view.
        /// </summary>
        public string NewSoftwareVersion { get; set; }

        private bool ShowRetrievePinCodePage
        {
            get => _showRetrievePinCodePage;
            set
            {
                _showRetrievePinCodePage = value;
                InvokeAsync(StateHasChanged);
            }
        }

        protected override Task OnInitializedAsync()
        {
            // Every progress report from the service now calls OnProgressUpdated on this page.
            FirmwareUpdateService.UpdateProgress += OnProgressUpdated;

            return base.OnInitializedAsync();
        }

        private ProgrammingStatus _programmingStatus = ProgrammingStatus.NotStarted;
        /// <summary>
        /// Assigned from a background task in UpdateMowerFirmwareAsync, so the setter routes the
        /// re-render through InvokeAsync.
        /// </summary>
        public ProgrammingStatus ProgrammingStatus
        {
            get => _programmingStatus;
            set
            {
                _programmingStatus = value;
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Re-renders on each progress report; clearing IsLoading lets the progress bar replace the
        /// spinner.
        /// </summary>
        private void OnProgressUpdated()
        {
            InvokeAsync(StateHasChanged);
            IsLoading = false;
        }

        /// <summary>
        /// Serves both Update and Retry. IsLoading goes true first, so the InProgress view opens
        /// with a spinner until progress arrives. Task.Run keeps the test suite off the render
        /// thread.
        /// </summary>
        private async void UpdateMowerFirmwareAsync()
        {
            IsLoading = true;

            await Task.Run(async () =>
            {
                // Set inside the task, so the switch to the InProgress view happens when the task
                // starts.
                ProgrammingStatus = ProgrammingStatus.InProgress;

                // CancellationToken.None means nothing on this page can stop a run once it starts.
                var result = await TestSuiteService.ExecuteAsync(
                    BundlePath, CancellationToken.None);

                // On a pass, the version is fetched before the status changes, so the Completed
                // view has it on its first render.
                if (result.Pass)
                {
                    NewSoftwareVersion = await AlleZoService.GetSoftwarePackageVersion();
                    ProgrammingStatus = ProgrammingStatus.Completed;
                }
                else
                {
                    ProgrammingStatus = ProgrammingStatus.Failed;
                }
            });
        }

        /// <summary>
        /// Starts internet tracking, then opens the disconnect instructions for this model. With a
        /// media index of 3 and model name "A B", the path is
        /// /instructions/Disconnect/3/1?modelname=A%20B.
        /// </summary>
        private void NavigateToDisconnectPage()
        {
            InternetAccessService.StartTrackInternetConnection();

            var mediaIndex = CatalogService.GetMediaIndex(MowerInfo.DeviceType, MowerInfo.DeviceVariant);
            var modelName = CatalogService.GetModelName(MowerInfo.DeviceType, MowerInfo.DeviceVariant);
            // EscapeDataString keeps spaces and reserved characters in the model name from
            // breaking the query string.
            NavigationService.NavigateTo($"/instructions/{InstructionType.Disconnect}/{mediaIndex}/1?modelname={Uri.EscapeDataString(modelName)}");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns early, so sequence numbers 0 to 2 belong to this branch alone.
            if (ShowRetrievePinCodePage)
            {
                builder.OpenComponent<RetrievePinCodePage>(0);
                builder.AddAttribute(1, "SerialNumber", MowerInfo.SerialNumber);
                // The child page gets a callback that clears the flag, bringing back the update
                // views.
                builder.AddAttribute(2, "NavigateBackFromPageAction", new Action(() => ShowRetrievePinCodePage = false));
                builder.CloseComponent();
                return;
            }

            // Shared by the current-version and new-version spans so they look the same.
            const string versionStyle = "color:grey; font-size: 1rem; margin-bottom: 20px;";

            // Each branch uses its own range of sequence numbers, unique across the method, so the
            // renderer can tell the views apart.
            switch (ProgrammingStatus)
            {
                case ProgrammingStatus.NotStarted:
                    builder.AddMarkupContent(3, "<h1>Update available!</h1>");
                    // The version span is emitted only when there is a non-empty version to show.
                    var currentVersion = MowerInfo?.SoftwarePackageVersion;
                    if (!string.IsNullOrEmpty(currentVersion))
                    {
                        builder.OpenElement(4, "span");
                        builder.AddAttribute(5, "style", versionStyle);
                        builder.AddMarkupContent(6, "\n Current software: ");
                        builder.OpenElement(7, "i");
                        builder.AddContent(8, currentVersion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(9, "button");
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMowerFirmwareAsync));
                    builder.AddContent(11, "Update firmware");
                    builder.CloseElement();
                    builder.AddMarkupContent(12, "\n");
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "retrieve-pin-div");
                    builder.OpenElement(15, "button");
                    // Only sets the flag; the setter's re-render swaps in the PIN-code page.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowRetrievePinCodePage = true; }));
                    builder.AddContent(17, "Retrieve PIN-code");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.InProgress:
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "programming-in-progress-div");
                    builder.AddMarkupContent(20, "<h1 style=\"margin-bottom: 10px;\">Updating mower firmware</h1>\n");
                    builder.AddMarkupContent(21, "<h3>This might take a while</h3>\n");
                    builder.AddMarkupContent(22, "<p style=\"color: #f15922;display: flex;justify-content: center;align-items: center;\"><span style=\"margin-right:2px;\" class=\"icon\">\uE97B </span>  Do not disconnect mower or close program during programming</p>");
                    // IsLoading stays true until the first progress event, so a spinner shows at
                    // the start of each run.
                    if (IsLoading)
                    {
                        builder.OpenComponent<SpinnerComponent>(23);
                        builder.CloseComponent();
                    }
                    else
                    {
                        // Only the last item is drawn, as the current step; with an empty list,
                        // just the headings and warning appear.
                        var progressItems = FirmwareUpdateService.GetProgress();
                        if (progressItems.Any())
                        {
                            var currentItem = progressItems.Last();
                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "style", "display:flex; justify-content:space-between;");
                            builder.OpenElement(26, "p");
                            builder.AddAttribute(27, "style", "margin-right: 5px;");
                            builder.AddMarkupContent(28, "<div class=\"spinner-grow spinner-grow-sm\" style=\"background:#f15922\"></div>\n");
                            builder.AddContent(29, currentItem.Name);
                            builder.CloseElement();
                            builder.AddMarkupContent(30, "\n");
                            builder.OpenElement(31, "p");
                            builder.OpenElement(32, "b");
                            builder.AddContent(33, currentItem.Progress);
                            builder.AddContent(34, "%");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(35, "div");
                            builder.AddAttribute(36, "class", "progress");
                            builder.OpenElement(37, "div");
                            builder.AddAttribute(38, "class", "progress-bar progress-bar-css");
                            builder.AddAttribute(39, "role", "progressbar");
                            // The bar width is the step's Progress as a percentage: Progress 42
                            // gives "width: 42%" and aria-valuenow 42.
                            builder.AddAttribute(40, "style", $"width: {currentItem.Progress}%");
                            builder.AddAttribute(41, "aria-valuenow", currentItem.Progress);
                            builder.AddAttribute(42, "aria-valuemin", "0");
                            builder.AddAttribute(43, "aria-valuemax", "100");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.Failed:
                    builder.AddMarkupContent(44, "<h1 style=\"display: flex; align-items: center;\"><span class=\"icon bg-fail\" style=\"color: #dc3545; font-size: xxx-large; margin-right: 10px;\">&#xe926;</span>\n Failed to update firmware\n</h1>\n");
                    builder.OpenElement(45, "button");
                    // Retry reuses the same handler, so it sets IsLoading again and returns to
                    // InProgress.
                    builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMowerFirmwareAsync));
                    builder.AddContent(47, "Retry update");
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\n");
                    builder.OpenElement(49, "button");
                    // Leaving after a failure goes through the same disconnect instructions as
                    // success.
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage));
                    builder.AddContent(51, "Disconnect");
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.Completed:
                    builder.AddMarkupContent(52, "<h1 style=\"display: flex; align-items: center;\"><span class=\"icon\" style=\"color: #198754; font-size: xxx-large; margin-right: 10px;\">&#xe930;</span>\n Successfully updated firmware\n</h1>");
                    // Skipped when the version lookup returned null or empty.
                    if (!string.IsNullOrEmpty(NewSoftwareVersion))
                    {
                        builder.OpenElement(53, "span");
                        builder.AddAttribute(54, "style", versionStyle);
                        builder.AddMarkupContent(55, "\n New software ");
                        builder.OpenElement(56, "i");
                        builder.AddContent(57, NewSoftwareVersion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(58, "button");
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage));
                    builder.AddContent(60, "OK");
                    builder.CloseElement();
                    break;
            }
        }
    }
}
