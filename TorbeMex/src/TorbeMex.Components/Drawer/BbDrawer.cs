namespace TorbeMex.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// Root provider component for the drawer system that provides context to all child components.
/// Manages drawer state and coordinates communication between trigger and content components.
/// </summary>
/// <remarks>
/// <para>
/// <strong>This component automatically provides context to all child components.</strong>
/// You don't need to explicitly declare context blocks when using BbDrawerTrigger or BbDrawerContent.
/// </para>
/// <para>
/// Child components automatically have access to this context through Blazor's cascading value system.
/// The context includes drawer state (open/closed) and directional information.
/// </para>
/// <para><strong>Usage:</strong></para>
/// <code>
/// &lt;BbDrawer @bind-Open="drawerOpen" Direction="DrawerDirection.Right"&gt;
///     &lt;BbDrawerTrigger&gt;Open&lt;/BbDrawerTrigger&gt;
///     &lt;BbDrawerContent&gt;
///         &lt;BbDrawerHeader&gt;
///             &lt;BbDrawerTitle&gt;Edit Profile&lt;/BbDrawerTitle&gt;
///         &lt;/BbDrawerHeader&gt;
///     &lt;/BbDrawerContent&gt;
/// &lt;/BbDrawer&gt;
/// </code>
/// </remarks>
public class BbDrawer : ComponentBase
{
    private bool _internalOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascades the drawer itself so that trigger and content can call SetOpen and read IsOpen.
        builder.OpenComponent<CascadingValue<BbDrawer>>(0);
        builder.AddComponentParameter(1, "Value", this);
        // IsFixed stops subscribers from re-rendering through the cascade; children re-render
        // because this drawer's own render passes them new content.
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(4, ChildContent);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Gets or sets the content to be rendered inside the drawer system.
    /// This content will have access to the drawer context.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether the drawer is currently open.
    /// Can be bound with @bind-Open for two-way binding.
    /// When set, the drawer operates in controlled mode.
    /// </summary>
    [Parameter]
    public bool? Open { get; set; }

    /// <summary>
    /// Event callback that is invoked when the open state changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Gets or sets the direction from which the drawer slides in.
    /// Default is DrawerDirection.Bottom.
    /// </summary>
    [Parameter]
    public DrawerDirection Direction { get; set; } = DrawerDirection.Bottom;

    /// <summary>
    /// Gets or sets whether the drawer is initially open in uncontrolled mode.
    /// This parameter is only used when the Open parameter is not set.
    /// Default is false.
    /// </summary>
    [Parameter]
    public bool DefaultOpen { get; set; }

    /// <summary>
    /// Controlled mode is chosen afresh on every read, so passing null for Open later switches the
    /// drawer to uncontrolled.
    /// </summary>
    internal bool IsControlled => Open.HasValue;

    /// <summary>
    /// In controlled mode the Open parameter wins, and the internal flag is ignored until Open
    /// becomes null again.
    /// </summary>
    internal bool IsOpen => Open ?? _internalOpen;

    /// <summary>
    /// A controlled drawer only reports the request and waits for the parent to pass back a new
    /// Open value; an uncontrolled one updates itself and re-renders.
    /// </summary>
    internal async Task SetOpen(bool open)
    {
        if (IsControlled)
        {
            // With no OpenChanged bound, a controlled drawer stays as it is.
            await OpenChanged.InvokeAsync(open);
        }
        else
        {
            _internalOpen = open;
            // Needed because this call may come from a child's event rather than from this
            // component's own handler.
            StateHasChanged();
        }
    }

    protected override void OnInitialized()
    {
        // Read once at initialization, so later changes to DefaultOpen have no effect.
        _internalOpen = DefaultOpen;
    }
}
