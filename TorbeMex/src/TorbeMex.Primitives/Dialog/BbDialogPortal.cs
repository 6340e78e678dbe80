using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// Renders its content in a div that is moved to the end of <see cref="Container"/> (the body by
/// default), so overlays and panels escape the stacking and clipping of the caller's layout.
/// </summary>
public class BbDialogPortal : ComponentBase, IAsyncDisposable
{
    private ElementReference element;
    private IJSObjectReference? module;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Gets or sets the CSS selector of the element to render into; null means the body.
    /// </summary>
    [Parameter]
    public string? Container { get; set; }

    /// <summary>
    /// Gets or sets the content to render in the portal.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-bb-portal", true);
        builder.AddElementReferenceCapture(2, value => element = value);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The div is rendered once and stays, so it is moved once.
        if (firstRender)
        {
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/TorbeMex.Primitives/js/primitives/portal.js");
            await module.InvokeVoidAsync("portal", element, Container);
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        if (module == null)
        {
            return;
        }

        try
        {
            // When an ancestor of the portal is removed, Blazor leaves the moved div behind.
            await module.InvokeVoidAsync("remove", element);
            await module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page is gone, and the div with it.
        }
    }
}
