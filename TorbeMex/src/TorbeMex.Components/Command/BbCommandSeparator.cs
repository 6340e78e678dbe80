using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// A separator between command list items or groups.
/// </summary>
public class BbCommandSeparator : ComponentBase, IDisposable
{
    private bool _isVisible = true;

    [CascadingParameter]
    public CommandContext? Context { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The hide rule comes first, so a caller style that sets display itself overrides it, e.g.
    /// "display: none; color: red".
    /// </summary>
    private string? MergedSeparatorStyle
    {
        get
        {
            var visibilityStyle = _isVisible ? null : "display: none";
            var userStyle = AdditionalAttributes?.TryGetValue("style", out var val) == true ? val?.ToString() : null;

            if (string.IsNullOrEmpty(userStyle))
            {
                return visibilityStyle;
            }

            return string.IsNullOrEmpty(visibilityStyle)
                ? userStyle
                : $"{visibilityStyle}; {userStyle}";
        }
    }

    private string CssClass => ClassNames.cn(
        "-mx-1 h-px bg-border",
        Class
    );

    protected override void OnInitialized()
    {
        // Subscribe to state changes to update visibility
        if (Context != null)
        {
            // Without a context the separator never subscribes and stays visible.
            Context.OnStateChanged += HandleContextStateChanged;
        }
    }

    private void HandleContextStateChanged()
    {
        if (Context == null)
        {
            return;
        }

        // Update visibility based on whether items are visible after filtering
        _isVisible = Context.HasVisibleItems();
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(3, "role", "separator");
        builder.AddAttribute(4, "aria-orientation", "horizontal");
        builder.AddMultipleAttributes(5, AdditionalAttributes);
        // After the caller's attributes, so the merged style, which holds the caller's style and
        // the hide rule, replaces the caller's own.
        builder.AddAttribute(2, "style", MergedSeparatorStyle);
        builder.CloseElement();
    }

    public void Dispose()
    {
        // Only the state-change event was subscribed, so only that one is removed.
        if (Context != null)
        {
            Context.OnStateChanged -= HandleContextStateChanged;
        }
    }

}
