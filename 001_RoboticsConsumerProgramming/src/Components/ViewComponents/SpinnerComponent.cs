using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    /// <summary>
    /// Turning circle shown while a page waits for the mower or the backend.
    /// </summary>
    public class SpinnerComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"spinner-div\"><div class=\"spinner-border\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>");
        }
    }
}
