/*
 * Drives single TorbeMex components through bUnit and checks both the markup they render and the
 * callbacks they raise: button attribute passthrough, switch, text input, two ways of building a
 * select, radio group and alert variants. Most tests render a component, fire a DOM event on its
 * markup, then assert on the captured callback value and on the re-rendered attributes. One test
 * uses a small Renderer subclass instead, which records the value attributes each diff would send,
 * to show that typing produces no value update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using TorbeMex.Components;
using TorbeMex.Primitives;

namespace TorbeMex.Tests;

/// <summary>
/// Deriving from BunitContext gives the tests a renderer, services and JS interop, and every Render
/// call below runs through them.
/// </summary>
public class ComponentTests : BunitContext
{
    /// <summary>
    /// The button is built with a raw builder so the handler is passed under the attribute-style
    /// name "onclick" rather than through a typed property, and "aria-required" checks that extra
    /// attributes reach the button element.
    /// </summary>
    [Fact]
    public void ButtonRunsTheOnclickItIsGivenByName()
    {
        var clicks = 0;
        // The client's pages pass the handler as "onclick".
        var cut = Render(b =>
        {
            b.OpenComponent<BbButton>(0);
            b.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => clicks++));
            b.AddComponentParameter(2, "aria-required", "true");
            b.CloseComponent();
        });
        // The count must be exactly 1, so the handler runs once per click.
        cut.Find("button").Click();
        Assert.Equal(1, clicks);
        Assert.Equal("true", cut.Find("button").GetAttribute("aria-required"));
    }

    /// <summary>
    /// The switch starts unchecked and no Checked value is ever fed back, so one click must raise
    /// true and the switch must update its own aria-checked.
    /// </summary>
    [Fact]
    public void SwitchFlips()
    {
        bool? raised = null;
        var cut = Render<BbSwitch>(p => p.Add(s => s.CheckedChanged, v => raised = v));
        cut.Find("[role=switch]").Click();
        Assert.True(raised);
        Assert.Equal("true", cut.Find("[role=switch]").GetAttribute("aria-checked"));
    }

    [Fact]
    public void InputRaisesValueChangedWhileTyping()
    {
        string? raised = null;
        var cut = Render<BbInput>(p => p.Add(i => i.ValueChanged, v => raised = v));
        // The C# literal is the text D:\Pro. Input fires oninput, so ValueChanged has to be raised
        // while typing rather than on change.
        cut.Find("input").Input("D:\\Pro");
        Assert.Equal("D:\\Pro", raised);
    }

    /// <summary>
    /// Runs on BrowserRenderer instead of bUnit so the diff that would reach the browser can be
    /// read directly.
    /// </summary>
    [Fact]
    public async Task InputSendsTheBrowserNoValueBackWhileTyping()
    {
        // A value sent back after a key overwrites whatever was typed while it travelled.
        var renderer = new BrowserRenderer();
        // The first render reaches UpdateDisplayAsync as insert edits, not SetAttribute edits, so
        // SentValues stays empty unless a later diff sets value.
        var id = await renderer.RenderAsync(new BbInput());
        var oninput = renderer.HandlerId(id, "oninput");
        // EventFieldInfo tells the renderer that this component's field already holds "Al" in the
        // browser, so its stored tree can match the client before diffing. Events must be
        // dispatched on the renderer's dispatcher.
        await renderer.Dispatcher.InvokeAsync(() => renderer.DispatchEventAsync(oninput,
            new EventFieldInfo { ComponentId = id, FieldValue = "Al" }, new ChangeEventArgs { Value = "Al" }));
        // Any entry here would be a value pushed back to the browser after the keystroke.
        Assert.Empty(renderer.SentValues);
    }

    /// <summary>Renders as the browser would be sent it, keeping each value attribute a render batch sets.</summary>
    private sealed class BrowserRenderer() : Renderer(new ServiceCollection().BuildServiceProvider(), NullLoggerFactory.Instance)
    {
        /// <summary>
        /// Each value carried by a SetAttribute edit, in the order the batches arrived.
        /// </summary>
        public List<object?> SentValues { get; } = [];

        /// <summary>
        /// One default dispatcher serialises rendering and event dispatch, so callers go through
        /// InvokeAsync.
        /// </summary>
        public override Dispatcher Dispatcher { get; } = Dispatcher.CreateDefault();

        /// <summary>
        /// Registers the component as a root and awaits its first render on the dispatcher. It
        /// returns the id that HandlerId and DispatchEventAsync need.
        /// </summary>
        public async Task<int> RenderAsync(IComponent component)
        {
            var id = AssignRootComponentId(component);
            await Dispatcher.InvokeAsync(() => RenderRootComponentAsync(id));
            return id;
        }

        public ulong HandlerId(int componentId, string name)
        {
            var frames = GetCurrentRenderTreeFrames(componentId);
            // The frames array can be longer than Count, so only the first Count frames are
            // searched. First throws if no attribute of that name exists. AttributeEventHandlerId
            // is the id the renderer assigned to the handler.
            return frames.Array.Take(frames.Count).First(f => f.FrameType == RenderTreeFrameType.Attribute && f.AttributeName == name).AttributeEventHandlerId;
        }

        /// <summary>
        /// Rethrowing makes a component exception fail the test instead of being logged.
        /// </summary>
        protected override void HandleException(Exception exception) => throw exception;

        /// <summary>
        /// Only SetAttribute edits are read, and every array is walked only up to its Count.
        /// </summary>
        protected override Task UpdateDisplayAsync(in RenderBatch batch)
        {
            for (var i = 0; i < batch.UpdatedComponents.Count; i++)
            {
                var edits = batch.UpdatedComponents.Array[i].Edits;
                for (var j = 0; j < edits.Count; j++)
                {
                    // An edit does not hold the attribute itself; ReferenceFrameIndex points into
                    // the batch's shared ReferenceFrames array.
                    var frame = batch.ReferenceFrames.Array[edits[j].ReferenceFrameIndex];
                    if (edits[j].Type == RenderTreeEditType.SetAttribute && frame.AttributeName == "value")
                        SentValues.Add(frame.AttributeValue);
                }
            }
            return Task.CompletedTask;
        }
    }

    [Fact]
    public void SelectFromOptionsShowsPlaceholderThenTheChosenText()
    {
        string? raised = null;
        // "xx" matches neither option, so the trigger starts on its placeholder.
        var cut = Render<BbFormFieldSelect<string>>(p => p
            .Add(s => s.Options, new[] { new SelectOption<string>("en", "English"), new SelectOption<string>("it", "Italiano") })
            .Add(s => s.Value, "xx")
            .Add(s => s.ValueChanged, v => raised = v));
        // Opening the select removes hidden from the listbox.
        cut.Find("[role=combobox]").Click();
        Assert.False(cut.Find("[role=listbox]").HasAttribute("hidden"));
        // Index 1 is "Italiano". Choosing it must raise its value "it", show its text and hide the
        // list again.
        cut.FindAll("[role=option]")[1].Click();
        Assert.Equal("it", raised);
        Assert.Equal("Italiano", cut.Find("[role=combobox] span").TextContent);
        Assert.True(cut.Find("[role=listbox]").HasAttribute("hidden"));
    }

    /// <summary>
    /// No item sets a text, so the trigger's "20" has to come from the matching item's rendered
    /// content.
    /// </summary>
    [Fact]
    public void ComposedSelectShowsTheSelectedItemAndClosesOnEscape()
    {
        string? raised = null;
        // Built the way BbPaginationPageSizeSelector builds it: items with content and no text.
        var cut = Render(b =>
        {
            // Sequence numbers are constants tied to each builder call site, which is what the
            // render tree diff expects. Inside the loop, 9 to 12 repeat for every size.
            b.OpenComponent<BbSelect<string>>(0);
            b.AddComponentParameter(1, "Value", "20");
            b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => raised = v));
            b.AddComponentParameter(3, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<BbSelectTrigger<string>>(4);
                select.AddComponentParameter(5, "ChildContent", (RenderFragment)(t => { t.OpenComponent<BbSelectValue>(6); t.CloseComponent(); }));
                select.CloseComponent();
                select.OpenComponent<BbSelectContent<string>>(7);
                select.AddComponentParameter(8, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var size in new[] { 10, 20, 50 })
                    {
                        items.OpenComponent<BbSelectItem<string>>(9);
                        items.AddComponentParameter(10, "Value", size.ToString());
                        items.AddComponentParameter(11, "ChildContent", (RenderFragment)(i => i.AddContent(12, size)));
                        items.CloseComponent();
                    }
                }));
                select.CloseComponent();
            }));
            b.CloseComponent();
        });
        Assert.Equal("20", cut.Find("[role=combobox] span").TextContent);
        cut.Find("[role=combobox]").Click();
        // Escape on the trigger closes the list without choosing anything, shown by hidden coming
        // back.
        cut.Find("[role=combobox]").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.True(cut.Find("[role=listbox]").HasAttribute("hidden"));
        cut.Find("[role=combobox]").Click();
        // Index 2 is 50. Its value string is raised and its content replaces the trigger text.
        cut.FindAll("[role=option]")[2].Click();
        Assert.Equal("50", raised);
        Assert.Equal("50", cut.Find("[role=combobox] span").TextContent);
    }

    [Fact]
    public void RadioChoiceChangesTheGroupValue()
    {
        // value is captured into the Value parameter only once, so the later checked asserts show
        // the group tracks the choice itself.
        var value = 1;
        var cut = Render<BbRadioGroup<int>>(p => p
            .Add(g => g.Value, value)
            .Add(g => g.ValueChanged, v => value = v)
            .Add(g => g.ChildContent, b =>
            {
                foreach (var (v, id) in new[] { (1, "one"), (2, "two") })
                {
                    b.OpenComponent<BbRadioGroupItem<int>>(0);
                    b.AddComponentParameter(1, "Value", v);
                    b.AddComponentParameter(2, "Id", id);
                    b.CloseComponent();
                }
            }));
        Assert.True(cut.Find("#one").HasAttribute("checked"));
        // Change(true) fires onchange as a browser radio would; afterwards #two must be checked
        // and #one unchecked.
        cut.Find("#two").Change(true);
        Assert.Equal(2, value);
        Assert.True(cut.Find("#two").HasAttribute("checked"));
        Assert.False(cut.Find("#one").HasAttribute("checked"));
    }

    /// <summary>
    /// Each row names a class the alert must carry and one it must not. The last row shows a Class
    /// of "bg-green-50" displacing the default "bg-background" instead of sitting beside it.
    /// </summary>
    [Theory]
    [InlineData(AlertVariant.Default, null, "bg-background", "text-destructive")]
    [InlineData(AlertVariant.Destructive, null, "text-destructive", "text-foreground")]
    [InlineData(AlertVariant.Warning, null, "bg-alert-warning-bg", "bg-background")]
    [InlineData(AlertVariant.Success, null, "text-alert-success-foreground", "text-foreground")]
    [InlineData(AlertVariant.Default, "bg-green-50", "bg-green-50", "bg-background")]
    public void AlertIsARoleAlertInItsVariantsColours(AlertVariant variant, string? cssClass, string present, string absent)
    {
        // The title goes in as a BbAlertTitle child, and the last assert expects it as an h5
        // inside the role=alert element.
        var cut = Render<BbAlert>(p => p
            .Add(a => a.Variant, variant)
            .Add(a => a.Class, cssClass)
            .Add(a => a.ChildContent, b => { b.OpenComponent<BbAlertTitle>(0); b.AddComponentParameter(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, "Title"))); b.CloseComponent(); }));
        var alert = cut.Find("[role=alert]");
        Assert.Contains(present, alert.ClassList);
        Assert.DoesNotContain(absent, alert.ClassList);
        Assert.Equal("Title", alert.QuerySelector("h5")?.TextContent);
    }
}
