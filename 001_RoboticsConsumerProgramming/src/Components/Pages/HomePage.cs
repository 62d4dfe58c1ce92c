/*
 * Start page for a window that has no connected mower yet. On initialization it hooks the
 * connection-status callback. If AlleZoService already reports Connected, it leaves at once for
 * the connected page; otherwise it loads the catalog and builds one clickable item per media group
 * of each brand. After the first render it starts the mower search on a background task. A later
 * status change from MowerConnectionService moves the window to the connected page, and clicking
 * an item opens step 1 of that group's connection instructions. Dispose cancels the token used for
 * the catalog and image loads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalveLor.AlleZo;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// Start page: searches for the mower and waits for it, while it lists the catalog's models so
    /// the user can open the connection instructions of theirs. A connected mower leads to the
    /// connected page.
    /// </summary>
    [Route("/")]
    public class HomePage : ComponentBase, IDisposable
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cancelled in Dispose, so catalog and image loads stop once the page is left.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        /// <summary>
        /// Filled once during initialization and read by BuildRenderTree. If the catalog fails to
        /// load it stays empty, and only the heading, the spinner and the search text remain.
        /// </summary>
        private readonly List<MediaListItem> _mediaListItems = new();

        [Inject]
        private MowerConnectionService MowerConnectionService { get; set; }

        [Inject]
        private AlleZoService AlleZoService { get; set; }

        [Inject]
        private CatalogService CatalogService { get; set; }

        [Inject]
        private MediaService MediaService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The handler is assigned rather than added, so it replaces whatever handler was set
            // before. It is set before the connected check, so a status change during the catalog
            // load still reaches this page.
            MowerConnectionService.ConnectionStatusChanged = OnConnectionStatusChanged;
            if (AlleZoService.ConnectionStatus == AlleZoConnectionStatus.Connected)
            {
                NavigationService.NavigateTo(NavigationUriHelper.MowerConnectedPage);
                return;
            }

            // A false result skips the list, but the search started in OnAfterRender still runs.
            if (await CatalogService.LoadCatalogAsync(_cancellationTokenSource.Token))
            {
                await LoadMediaListAsync(_cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// The search starts once the window has rendered, so the status bar already listens for
        /// the connection.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender && AlleZoService.ConnectionStatus != AlleZoConnectionStatus.Connected)
            {
                // Fire-and-forget on the thread pool, so rendering is not held up. Nothing awaits
                // this task, so SearchForMowerAsync catches and logs its own failures.
                _ = Task.Run(SearchForMowerAsync);
            }
        }

        private async Task SearchForMowerAsync()
        {
            try
            {
                await MowerConnectionService.SearchForMowerAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to search for the mower");
            }
        }

        /// <summary>
        /// One item per media group of each brand, holding the names of the models that share it.
        /// </summary>
        private async Task LoadMediaListAsync(CancellationToken cancellationToken)
        {
            foreach (var brand in Enum.GetValues<Brand>())
            {
                // Models of one brand that share a MediaGroupIndex become one item. For example,
                // brand Foo with models 300 and 500 both on index 2 gives MediaIndex 2 and the
                // name "Foo 300, 500".
                foreach (var group in CatalogService.GetModelsByBrand(brand).GroupBy(m => m.MediaGroupIndex))
                {
                    // Image URIs are fetched one group at a time, each awaited before the next
                    // item is added.
                    _mediaListItems.Add(new MediaListItem
                    {
                        MediaIndex = group.Key,
                        GroupedNames = $"{brand} " + string.Join(", ", group.Select(m => m.Model)),
                        ImageSource = await MediaService.GetProductImageSasUri(group.Key, cancellationToken)
                    });
                }
            }
        }

        private void OnConnectionStatusChanged(AlleZoConnectionStatus status)
        {
            // The callback can arrive off the render thread, so navigation goes through
            // InvokeAsync. It navigates on every reported status, whatever its value.
            InvokeAsync(() => NavigationService.NavigateTo(NavigationUriHelper.MowerConnectedPage));
        }

        private void NavigateToConnectionInstructions(MediaListItem item)
        {
            // Always starts at step 1. The grouped names are escaped for the query, so "Foo 300,
            // 500" travels as Foo%20300%2C%20500 and InstructionsPage shows it in its heading.
            NavigationService.NavigateTo($"/instructions/{InstructionType.Connection}/{item.MediaIndex}/1?modelname={Uri.EscapeDataString(item.GroupedNames)}");
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "info-div");
            builder.AddMarkupContent(2, "<h1>Connect your mower</h1>\n");
            builder.AddMarkupContent(3, "<h3>Connect the mower to this computer with a USB cable. Select your model to see how.</h3>\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "media-list");
            foreach (var item in _mediaListItems)
            {
                builder.OpenElement(6, "button");
                // The item's MediaIndex keys the button, so it must be unique across the list for
                // the diff to match buttons to items.
                builder.SetKey(item.MediaIndex);
                builder.AddAttribute(7, "class", "media-list-item");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToConnectionInstructions(item)));
                // Groups without an image URI get a text-only button.
                if (!string.IsNullOrEmpty(item.ImageSource))
                {
                    builder.OpenElement(9, "img");
                    builder.AddAttribute(10, "src", item.ImageSource);
                    builder.AddAttribute(11, "alt", item.GroupedNames);
                    builder.CloseElement();
                }
                builder.OpenElement(12, "span");
                builder.AddContent(13, item.GroupedNames);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The spinner and the searching text sit below the list for as long as this page
            // stays, since nothing here removes them.
            builder.OpenComponent<SpinnerComponent>(14);
            builder.CloseComponent();
            builder.AddMarkupContent(15, "<h3>Searching for mower...</h3>");
            builder.CloseElement();
        }
    }
}
