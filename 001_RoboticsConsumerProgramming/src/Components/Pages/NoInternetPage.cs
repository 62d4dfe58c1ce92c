using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// Shown by InternetAccessService while the internet is lost; it navigates back when the
    /// connection returns.
    /// </summary>
    [Route("/no-internet")]
    public class NoInternetPage : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"info-div\"><span class=\"icon info-icon\" style=\"color:#f15922; font-size:8rem\">&#xe929;</span>\n<h1>No internet connection</h1>\n<h3>Connect this computer to the internet to continue</h3></div>");
        }
    }
}
