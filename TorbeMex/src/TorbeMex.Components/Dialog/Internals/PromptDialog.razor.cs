/*
 * Renders a text prompt: the header, one input with its validation errors, and cancel and submit
 * buttons. The typed text lives in inputValue. It is seeded from Options.DefaultValue in
 * OnInitialized and updated by the input's ValueChanged callback. Each change re-renders the
 * component, which recomputes Errors from Options.Required and Options.MaxLength. While any error
 * exists, the field is marked invalid and submit is disabled. Submit resolves the dialog through
 * DialogService with Ok(inputValue), and cancel resolves it with Cancel.
 */
using System.Linq.Expressions;
using TorbeMex.Components.Components.Dialog.Internals.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components.Components.Dialog.Internals;

#pragma warning disable CA1708
public class PromptDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public PromptDialogData Dialog { get; set; } = default!;
    [Parameter]
    public string? TitleId { get; set; }
    [Parameter]
    public string? DescriptionId { get; set; }

    /// <summary>
    /// Current input text. It is null when DefaultValue is null and nothing has been typed.
    /// </summary>
    private string? inputValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogHeader>(0);
        builder.AddComponentParameter(1, "Title", this.Dialog.Title);
        builder.AddComponentParameter(2, "Description", this.Dialog.Description);
        builder.AddComponentParameter(3, "TitleId", this.TitleId);
        builder.AddComponentParameter(4, "DescriptionId", this.DescriptionId);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n\n");

        builder.OpenComponent<BbField>(6);
        // IsInvalid and the Errors list passed below are both computed from inputValue during the
        // same render, so the field state and the shown messages agree.
        builder.AddComponentParameter(7, "IsInvalid", this.IsInvalid);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<BbFieldContent>(9);
            field.AddAttribute(10, "ChildContent", (RenderFragment)(fieldContent =>
            {
                fieldContent.OpenComponent<BbInput>(11);
                fieldContent.AddComponentParameter(12, "Placeholder", this.Dialog.Options.Placeholder);
                fieldContent.AddComponentParameter(13, "Value", this.inputValue);
                // Because the callback's receiver is this component, storing the text triggers a
                // re-render, which refreshes the errors and the submit button's Disabled state on
                // every change.
                fieldContent.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => this.inputValue = value));
                // ValueExpression names inputValue as the bound field, completing the
                // Value/ValueChanged/ValueExpression trio of Blazor two-way binding.
                fieldContent.AddComponentParameter(15, "ValueExpression", (Expression<Func<string?>>)(() => this.inputValue));
                fieldContent.CloseComponent();
            }));
            field.CloseComponent();
            field.AddMarkupContent(16, "\n    ");
            field.OpenComponent<BbFieldError>(17);
            field.AddComponentParameter(18, "Errors", (IEnumerable<string>)this.Errors);
            field.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n\n\n");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex flex-col-reverse sm:flex-row sm:justify-end sm:space-x-2");

        builder.OpenComponent<BbButton>(22);
        builder.AddComponentParameter(23, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Cancel));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(26, this.Dialog.Options.CancelText);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\n\n    ");

        builder.OpenComponent<BbButton>(28);
        // Submit is disabled while the value is required but blank, or longer than MaxLength.
        builder.AddComponentParameter(29, "Disabled", this.IsInvalid);
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Submit));
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(32, this.Dialog.Options.ConfirmText);
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // OnInitialized runs once per component instance, so a later re-render does not reset what
        // the user typed back to DefaultValue.
        this.inputValue = this.Dialog.Options.DefaultValue;
    }

    private void Cancel()
    {
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Cancel());
    }

    private void Submit()
    {
        // The raw text is passed on, so it can be null, empty or whitespace when Required is
        // false.
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Ok(this.inputValue));
    }

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    private IReadOnlyList<string> Errors
    {
        get
        {
            List<string> errors = new();

            // IsNullOrWhiteSpace treats null, empty and spaces-only text as missing, so with
            // Required set, "   " fails.
            if (this.Dialog.Options.Required && string.IsNullOrWhiteSpace(this.inputValue))
                errors.Add("The value is required");
            // A MaxLength of 0 or less turns the check off. With MaxLength 5, "abcdef" (length 6)
            // adds an error. A null inputValue makes the lifted comparison false, so it adds none.
            if (this.Dialog.Options.MaxLength > 0 && this.inputValue?.Length > this.Dialog.Options.MaxLength)
                errors.Add($"Value must be at most {this.Dialog.Options.MaxLength} characters.");

            return errors;
        }
    }

    /// <summary>
    /// Builds the whole Errors list only to count it.
    /// </summary>
    private bool IsInvalid => this.Errors.Count > 0;
}
#pragma warning restore CA1708
