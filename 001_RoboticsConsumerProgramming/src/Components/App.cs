using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Robotics.ConsumerProgramming.Components
{
    /// <summary>
    /// The document the browser loads: styles, the head outlet and the routes, which run
    /// interactively on the server, so one browser window is one circuit.
    /// </summary>
    public class App : ComponentBase
    {
        /// <summary>
        /// Not prerendered: the pages start the mower search and the firmware check when they
        /// initialize, which must happen once per window.
        /// </summary>
        private static readonly IComponentRenderMode InteractiveServer = new InteractiveServerRenderMode(prerender: false);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "en");
            builder.OpenElement(3, "head");
            builder.AddMarkupContent(4, "<meta charset=\"utf-8\" />\n<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n<base href=\"/\" />\n<title>Robotic Mower Upgrade</title>\n<link rel=\"stylesheet\" href=\"css/app.css\" />\n");
            builder.OpenComponent<HeadOutlet>(5);
            builder.AddComponentRenderMode(InteractiveServer);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(6, "body");
            builder.OpenComponent<Routes>(7);
            builder.AddComponentRenderMode(InteractiveServer);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "<script src=\"_framework/blazor.web.js\"></script>\n");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
