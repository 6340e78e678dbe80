/*
 * Renders the scrollable listbox that hosts command items, followed by a spinner while IsLoading
 * is true or else an optional end-of-list message. When OnLoadMore has a handler and IsLoading is
 * false, each scroll event asks a JS helper whether the list is within 80px of its bottom, and if
 * so awaits OnLoadMore. The JS module is imported on the first such scroll, reused afterwards and
 * disposed in DisposeAsync. The measured element comes from a reference captured while rendering.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

public class BbCommandList : ComponentBase, IAsyncDisposable
{
    private ElementReference _scrollRef;
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Set while OnLoadMore runs, so scroll checks that come back meanwhile ask for no second page.
    /// </summary>
    private bool _loadingMore;

    [CascadingParameter]
    public CommandContext? Context { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IBbLocalizer Localizer { get; set; } = null!;

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    public EventCallback OnLoadMore { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public string? EndOfListMessage { get; set; }

    private string CssClass => ClassNames.cn(
        "max-h-[300px] overflow-y-auto overflow-x-hidden",
        Class
    );

    private async Task HandleScroll()
    {
        if (OnLoadMore.HasDelegate == false || IsLoading)
        {
            return;
        }

        // Initialize JS module once
        _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/TorbeMex.Primitives/js/primitives/element-utils.js");

        // Only disconnect, cancellation and disposal errors are caught here. Any other exception
        // from the JS call or from OnLoadMore propagates out of the scroll handler.
        try
        {
            var isNearBottom = await _jsModule.InvokeAsync<bool>(
                    "isNearBottom",
                    _scrollRef,
                    80.0); // 80px threshold

            // One load at a time, even while the parent has not yet set IsLoading.
            if (isNearBottom && !_loadingMore)
            {
                // Suppose two scroll events arrive near the bottom. The first sets the flag and
                // awaits OnLoadMore, and the second finds the flag set and does nothing. The
                // finally block clears the flag even if the handler throws, so a failed load does
                // not block later ones.
                _loadingMore = true;
                try
                {
                    await OnLoadMore.InvokeAsync();
                }
                finally
                {
                    _loadingMore = false;
                }
            }
        }
        catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
        {
            // Component is being disposed or circuit is disconnected - safe to ignore
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Null when there is no context, in which case Blazor leaves the id attribute out.
        builder.AddAttribute(1, "id", Context?.ListId);
        builder.AddAttribute(2, "onscroll",
                EventCallback.Factory.Create<EventArgs>(this, HandleScroll));
        builder.AddAttribute(3, "class", CssClass);
        builder.AddAttribute(4, "role", "listbox");
        builder.AddAttribute(5, "aria-label", Localizer["Command.CommandList"]);
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // _scrollRef is what isNearBottom measures, so the helper checks this container rather
        // than the page.
        builder.AddElementReferenceCapture(7, element => _scrollRef = element);
        builder.AddContent(8, ChildContent);

        // Loading indicator
        if (IsLoading)
        {
            // The spinner branch takes precedence over EndOfListMessage, so the message only shows
            // once IsLoading is false.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex items-center justify-center py-2");
            builder.OpenComponent<BbSpinner>(11);
            builder.AddComponentParameter(12, "Size", SpinnerSize.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(EndOfListMessage))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "py-2 text-center text-xs text-muted-foreground");
            builder.AddContent(15, EndOfListMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        if (_jsModule != null)
        {
            try
            {
                await _jsModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Component is being disposed or circuit is disconnected - safe to ignore
            }

            // Cleared so that a second DisposeAsync call does nothing.
            _jsModule = null;
        }
    }
}
