/*
 * Defines a combobox option that registers its value and text with the enclosing BbCombobox when
 * it initializes and again on every parameter update. Unless the cascaded registration-only flag
 * is true, it renders as a BbCommandItem, and selecting that item forwards the value and text to
 * the parent's HandleItemSelected. A check icon after the label is fully visible only when the
 * parent reports this value as selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace TorbeMex.Components;

public class BbComboboxItem<TValue> : ComponentBase, IDisposable
{
    /// <summary>
    /// OnInitialized throws when no combobox cascades this parent, so the item cannot be used on
    /// its own.
    /// </summary>
    [CascadingParameter] private BbCombobox<TValue>? Parent { get; set; }
    /// <summary>
    /// When true, the item only registers with the parent and renders no markup.
    /// </summary>
    [CascadingParameter(Name = "BbComboboxRegistrationOnly")] private bool RegistrationOnly { get; set; }

    [Parameter, EditorRequired] public TValue Value { get; set; } = default!;
    [Parameter, EditorRequired] public string Text { get; set; } = default!;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Falls back to false when there is no parent.
    /// </summary>
    private bool IsSelected => Parent?.IsValueSelected(Value) ?? false;

    protected override void OnInitialized()
    {
        if (Parent == null)
        {
            throw new InvalidOperationException("BbComboboxItem must be used within a BbCombobox component.");
        }
        // Register with parent
        Parent.RegisterItem(Value, Text);
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Registering again on each parameter update keeps the parent's value-to-text entry
        // current when Value or Text changes.
        Parent?.RegisterItem(Value, Text);
    }

    private async Task HandleSelect()
    {
        // The null-forgiving operator holds because OnInitialized has already thrown if Parent was
        // missing.
        await Parent!.HandleItemSelected(Value, Text);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!RegistrationOnly)
        {
            builder.OpenComponent<BbCommandItem>(0);
            // The command item receives the value's string form, so a null Value passes null.
            builder.AddComponentParameter(1, "Value", Value?.ToString());
            builder.AddComponentParameter(2, "OnSelect", EventCallback.Factory.Create(this, HandleSelect));
            builder.AddComponentParameter(3, "SearchText", Text);
            builder.AddComponentParameter(4, "Disabled", Disabled);
            builder.AddMultipleAttributes(5, AdditionalAttributes);
            // Custom ChildContent replaces the plain Text label, and the check icon follows in
            // both cases.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
            {
                if (ChildContent != null)
                {
                    content.AddContent(7, ChildContent);
                }
                else
                {
                    content.AddContent(8, Text);
                }

                content.OpenElement(9, "svg");
                content.AddAttribute(10, "xmlns", "http://www.w3.org/2000/svg");
                content.AddAttribute(11, "width", "16");
                content.AddAttribute(12, "height", "16");
                content.AddAttribute(13, "viewBox", "0 0 24 24");
                content.AddAttribute(14, "fill", "none");
                content.AddAttribute(15, "stroke", "currentColor");
                content.AddAttribute(16, "stroke-width", "2");
                content.AddAttribute(17, "stroke-linecap", "round");
                content.AddAttribute(18, "stroke-linejoin", "round");
                // An unselected item still keeps the icon's space and only hides it with
                // opacity-0.
                content.AddAttribute(19, "class", "ml-auto h-4 w-4 shrink-0 " + (IsSelected ? "opacity-100" : "opacity-0"));
                content.AddAttribute(20, "aria-label", IsSelected ? "Selected" : "");
                content.AddMarkupContent(21, "<path d=\"M20 6 9 17l-5-5\"></path>");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
