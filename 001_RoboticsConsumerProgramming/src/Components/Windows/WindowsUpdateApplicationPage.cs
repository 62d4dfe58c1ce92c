/*
 * Full-page notice of a newer application version, with a single Install button wired to
 * WindowsUpdateManger.InstallUpdate. The page holds no state of its own and reads nothing before
 * rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Managers.Windows;

namespace Robotics.ConsumerProgramming.Components.Windows
{
    /// <summary>
    /// Page offering the newer version found by the updater; installing closes the application.
    /// </summary>
    [Route("/windows-update-available")]
    public class WindowsUpdateApplicationPage : ComponentBase
    {
        [Inject]
        private WindowsUpdateManger UpdateManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The header div sits outside info-div, above the message.
            builder.AddMarkupContent(0, "<div class=\"header\"></div>\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-div");
            builder.AddMarkupContent(3, "<span class=\"icon info-icon\" style=\"color:#0d6efd; font-size:8rem\">&#xe94f;</span>\n");
            builder.AddMarkupContent(4, "<h1>New application version is available!</h1>\n");
            builder.AddMarkupContent(5, "<h3>Press \"Install\" to close the application and install the latest version</h3>\n");
            builder.OpenElement(6, "button");
            // The method group is bound at render time, so the click calls InstallUpdate on the
            // injected manager instance.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateManager.InstallUpdate));
            builder.AddContent(8, "Install");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
