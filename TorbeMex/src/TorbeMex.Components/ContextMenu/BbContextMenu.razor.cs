/*
 * Wraps the primitive context menu, forwarding the open state, its change callback and the child
 * content. It also keeps a reference to the rendered primitive so code in the same assembly can
 * open the menu at a point or close it. OpenAt and Close act only after the first render has
 * captured that reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenu : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildRenderTree and stays null until the primitive has
    /// rendered.
    /// </summary>
    private Primitives.ContextMenu.BbContextMenu? primitiveRef;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool? Open { get; set; }

    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenu>(0);
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, OpenChanged));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(4, ChildContent)));
        builder.AddComponentReferenceCapture(5, value => primitiveRef = (Primitives.ContextMenu.BbContextMenu)value);
        builder.CloseComponent();
    }

    /// <summary>
    ///     Opens the context menu at the specified coordinates.
    /// </summary>
    /// <param name="x">The x-coordinate relative to the viewport.</param>
    /// <param name="y">The y-coordinate relative to the viewport.</param>
    internal async Task OpenAt(double x, double y)
    {
        // Before the first render there is no primitive yet, so the call does nothing.
        if (primitiveRef is not null)
        {
            await primitiveRef.OpenAt(x, y);
        }
    }

    /// <summary>
    ///     Closes the context menu.
    /// </summary>
    internal async Task Close()
    {
        if (primitiveRef is not null)
        {
            await primitiveRef.Close();
        }
    }
}
