using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// The element of a part that can render as its child: a button, or a span with display: contents
/// that adds no box and receives the clicks bubbling up from the child element.
/// </summary>
internal static class AsChildElement
{
    /// <summary>
    /// Opens the element (sequence numbers 0 to 2); the caller adds the rest and closes it.
    /// </summary>
    public static void Open(RenderTreeBuilder builder, bool asChild)
    {
        builder.OpenElement(0, asChild ? "span" : "button");
        if (asChild)
        {
            builder.AddAttribute(1, "style", "display: contents");
        }
        else
        {
            builder.AddAttribute(2, "type", "button");
        }
    }
}
