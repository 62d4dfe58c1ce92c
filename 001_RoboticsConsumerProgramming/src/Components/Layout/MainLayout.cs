/*
 * Builds the app's page shell in code: a div of class "page" holds a main element with the routed
 * page's Body, then a footer that hosts the status bar component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Robotics.ConsumerProgramming.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 6 are fixed per call site so the renderer can diff renders;
            // keep them unique and stable.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page");

            builder.OpenElement(2, "main");
            builder.AddContent(3, Body);
            builder.CloseElement();

            builder.AddMarkupContent(4, "\n");

            builder.OpenElement(5, "footer");
            builder.OpenComponent<StatusBarComponent>(6);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
