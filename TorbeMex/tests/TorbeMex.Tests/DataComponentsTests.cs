/*
 * Exercises the larger TorbeMex components with bUnit: command palette filtering and keyboard
 * focus, combobox, dashboard grid, data grid, data table, provider-fed virtualized groups and dock
 * splits. The constructor registers the library's services and puts JS interop in loose mode, so
 * components that call scripts can render without each call being set up. Tests that depend on a
 * script call set up that module and inspect its invocations. One test instead runs the dashboard
 * grid's JavaScript under Node against a hand-built fake DOM and compares the calls it makes back
 * into .NET.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using TorbeMex.Components;
using TorbeMex.Primitives.DashboardGrid;

namespace TorbeMex.Tests;

public class DataComponentsTests : BunitContext
{
    /// <summary>
    /// AddTorbeMex registers the services the components inject. Loose mode makes JS calls that
    /// were not set up return default results instead of failing.
    /// </summary>
    public DataComponentsTests()
    {
        Services.AddTorbeMex();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// A record, so two Row("y") instances are equal and selections can be compared by value.
    /// </summary>
    public record Row(string Name);

    [Fact]
    public void CommandFiltersBySearchAndEnterRunsTheFocusedItem()
    {
        var selected = new List<string>();
        // Each item's OnSelect appends its own value, so selected lists every item that ran.
        RenderFragment Item(string value) => b =>
        {
            b.OpenComponent<BbCommandItem>(0);
            b.AddComponentParameter(1, "Value", value);
            b.AddComponentParameter(2, "OnSelect", EventCallback.Factory.Create(this, () => selected.Add(value)));
            b.AddComponentParameter(3, "ChildContent", (RenderFragment)(c => c.AddContent(4, value)));
            b.CloseComponent();
        };
        var cut = Render<BbCommand>(p => p.AddChildContent<BbCommandInput>().AddChildContent<BbCommandList>(l => l.AddChildContent(b =>
        {
            b.AddContent(0, Item("Apple"));
            b.AddContent(1, Item("Banana"));
            b.AddContent(2, Item("Blueberry"));
        })));

        // "b" keeps Banana and Blueberry and drops Apple. Since "Banana" starts with a capital B,
        // the match ignores case.
        cut.Find("input").Input("b");
        Assert.Equal(["Banana", "Blueberry"], cut.FindAll("[role=option]").Select(o => o.TextContent));

        // Keys are sent to the first div, the command root, not to the input.
        var root = cut.Find("div");
        root.KeyDown("ArrowDown");
        root.KeyDown("ArrowDown");
        // Focus is read from data-focused rather than DOM focus; after two ArrowDowns it must be
        // on Blueberry.
        Assert.Equal("Blueberry", cut.Find("[data-focused=true]").TextContent);
        root.KeyDown("Enter");
        // Enter runs only the focused item's OnSelect.
        Assert.Equal(["Blueberry"], selected);
    }

    [Fact]
    public void KeyboardFocusRunsOnFromItemsIntoAVirtualizedGroup()
    {
        string? picked = null;
        // "a" matches Apple, Avocado and Banana: one plain item followed by two virtualized ones.
        // Focus has to cross from the plain item into the group (four downs, one up), and Enter
        // must report the group item's value through OnValueChange.
        var cut = Render<BbCommand>(p => p
            .Add(c => c.OnValueChange, v => picked = v)
            .AddChildContent<BbCommandInput>()
            .AddChildContent(b =>
            {
                b.OpenComponent<BbCommandItem>(0);
                b.AddComponentParameter(1, "Value", "Apple");
                b.CloseComponent();
                b.OpenComponent<BbCommandVirtualizedGroup<string>>(2);
                // The casts give the collection expression and the lambdas a type, because
                // AddComponentParameter takes object.
                b.AddComponentParameter(3, "Items", (IReadOnlyList<string>)["Avocado", "Banana"]);
                b.AddComponentParameter(4, "ItemValue", (Func<string, string>)(s => s));
                b.AddComponentParameter(5, "ItemTemplate", (RenderFragment<string>)(s => c => c.AddContent(0, s)));
                b.CloseComponent();
            }));

        cut.Find("input").Input("a");
        var root = cut.Find("div");
        foreach (var key in new[] { "ArrowDown", "ArrowDown", "ArrowDown", "ArrowDown", "ArrowUp", "Enter" })
            root.KeyDown(key);

        Assert.Equal("Avocado", picked);
    }

    [Fact]
    public void ComboboxItemSelectionSetsTheValueAndShowsItsText()
    {
        int? value = null;
        var cut = Render<BbCombobox<int>>(p => p
            .Add(c => c.Placeholder, "Pick")
            .Add(c => c.ValueChanged, v => value = v)
            .AddChildContent<BbComboboxItem<int>>(i => i.Add(c => c.Value, 2).Add(c => c.Text, "Two")));

        // Clicking the trigger opens the list. Choosing its one option must raise 2, close the
        // list so no option remains, and put the item's Text in the trigger span.
        cut.Find("button").Click();
        cut.Find("[role=option]").Click();

        Assert.Equal(2, value);
        Assert.Empty(cut.FindAll("[role=option]"));
        Assert.Equal("Two", cut.Find("button span").TextContent);
    }

    [Fact]
    public async Task DashboardDragEndMovesTheWidget()
    {
        WidgetDragEventArgs? drag = null;
        var cut = Render<TorbeMex.Components.BbDashboardGrid>(p => p
            .Add(g => g.OnWidgetDragEnd, e => drag = e)
            .AddChildContent<TorbeMex.Components.BbDashboardWidget>(w => w
                .Add(x => x.Id, "a").Add(x => x.Column, 1).Add(x => x.Row, 1).Add(x => x.ColumnSpan, 4).Add(x => x.RowSpan, 2)));

        // Calls the drag-end handler the grid script would invoke, on the renderer's dispatcher.
        await cut.InvokeAsync(() => cut.Instance.JsOnWidgetDragEnd("a", 5, 3));

        // The new position is column 5, row 3, with the widget's 4 by 2 span kept. The old one is
        // the 1, 1 it was declared at.
        Assert.Equal(new WidgetPosition("a", 5, 3, 4, 2), drag?.NewPosition);
        Assert.Equal(new WidgetPosition("a", 1, 1, 4, 2), drag?.OldPosition);
        Assert.Contains("grid-column: 5 / span 4; grid-row: 3 / span 2", cut.Find("[data-widget-id=a]").GetAttribute("style"));
    }

    /// <summary>
    /// StateChanged yields before counting, so each save finishes after the grid's own await. The
    /// test waits for the second save and a fresh render, then checks that finishing the compaction
    /// asked for no further requestCompact.
    /// </summary>
    [Fact]
    public void DashboardAskedForNoNewCompactionAfterOneCompletesWhileAnAsyncStateHandlerRuns()
    {
        var saves = 0;
        var module = JSInterop.SetupModule("./_content/TorbeMex.Components/js/dashboard-grid.js");
        var cut = Render<TorbeMex.Components.BbDashboardGrid>(p => p
            .Add(g => g.State, new DashboardGridState())
            .Add(g => g.StateChanged, async _ => { await Task.Yield(); saves++; })
            .AddChildContent<TorbeMex.Components.BbDashboardWidget>(w => w.Add(x => x.Id, "a")));
        // The widget's registration asks for one compaction.
        cut.WaitForAssertion(() => Assert.Single(module.Invocations["requestCompact"]), TimeSpan.FromSeconds(5));
        // The count is taken after the first request, so the wait below needs a render caused by
        // the completion.
        var renders = cut.RenderCount;

        // Reports one compacted position, as the script would answer requestCompact.
        cut.InvokeAsync(() => cut.Instance.JsOnCompactComplete([new() { WidgetId = "a", Col = 1, Row = 1, ColSpan = 1, RowSpan = 1 }]));
        cut.WaitForState(() => saves == 2 && cut.RenderCount > renders, TimeSpan.FromSeconds(5));

        Assert.Single(module.Invocations["requestCompact"]);
    }

    [Fact]
    public void DashboardMinWidthWidensTheGridInsideItsScrollWrapper()
    {
        var cut = Render<TorbeMex.Components.BbDashboardGrid>(p => p.Add(g => g.MinWidth, 1200));

        // MinWidth goes on the inner [data-dashboard-id] element and not on the outer first div,
        // so the grid keeps 1200 px inside its wrapper.
        Assert.DoesNotContain("min-width", cut.Find("div").GetAttribute("style"));
        Assert.Contains("min-width: 1200px", cut.Find("[data-dashboard-id]").GetAttribute("style"));
    }

    [Fact]
    public async Task CommandListAsksForOneMorePageAtATime()
    {
        var load = new TaskCompletionSource();
        var loads = 0;
        // isNearBottom is stubbed true, so every scroll asks for more. The load task stays pending
        // until SetResult.
        JSInterop.SetupModule("./_content/TorbeMex.Primitives/js/primitives/element-utils.js").Setup<bool>("isNearBottom", _ => true).SetResult(true);
        var cut = Render<BbCommandList>(p => p.Add(l => l.OnLoadMore, () => { loads++; return load.Task; }));

        cut.Find("[role=listbox]").Scroll();
        // This second scroll comes while the first load is still pending and must not start
        // another.
        cut.Find("[role=listbox]").Scroll();
        Assert.Equal(1, loads);
        // Completing the load on the dispatcher lets the list finish its await, and the next
        // scroll then loads again.
        await cut.InvokeAsync(load.SetResult);
        cut.Find("[role=listbox]").Scroll();
        Assert.Equal(2, loads);
    }

    [Fact]
    public void DashboardEmptyStateLeavesOnceTheFirstWidgetRegisters()
    {
        var cut = Render<TorbeMex.Components.BbDashboardGrid>();
        Assert.Contains("No widgets", cut.Markup);

        // Re-rendering with a widget child lets it register, after which the "No widgets"
        // placeholder must be gone.
        cut.Render(p => p.AddChildContent<TorbeMex.Components.BbDashboardWidget>(w => w.Add(x => x.Id, "a")));

        Assert.DoesNotContain("No widgets", cut.Markup);
    }

    [Fact]
    public async Task DashboardScriptKeepsStaticWidgetsWhereTheyAre()
    {
        // The grid script on a stand-in page: 12 columns 100 px apart, rows 48 px apart. "m" is
        // dragged from column 7 onto the static "s" at (1, 1); the static "t" has free rows above it.
        var script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/TorbeMex.Components/wwwroot/js/dashboard-grid.js"));
        // $$ makes single braces plain JavaScript and leaves only {{...}} as C# interpolation. The
        // script path, five directories above the test binaries, becomes a file URL that import
        // accepts. Width 1188 with 12 columns and an 8 px gap gives (1188 − 11 × 8) / 12 ≈ 91.7 px
        // columns, about 100 px apart, and rows 40 + 8 = 48 px apart. The pointer starts at x 610,
        // in column 7 where "m" sits, and moves to x 10, which is column 1.
        var page = $$"""
            const listeners = {}, calls = [];
            const grid = { clientWidth: 1188, clientLeft: 0, clientTop: 0, addEventListener: (t, f) => listeners[t] = f,
                getBoundingClientRect: () => ({ left: 0, top: 0 }), querySelectorAll: () => widgets };
            const widget = (id, col, row, isStatic) => { const w = { style: {}, dataset: { widgetId: id, col, row, colSpan: 4, rowSpan: 4,
                draggable: String(!isStatic), static: String(isStatic) } }; w.closest = s => s === "[data-dashboard-id]" ? grid : s === "[data-dashboard-widget]" ? w : null; return w; };
            const widgets = [widget("s", 1, 1, true), widget("m", 7, 1, false), widget("t", 5, 9, true)];
            Object.assign(globalThis, { document: { querySelector: () => grid }, ResizeObserver: class { observe() { } },
                window: { addEventListener: (t, f) => listeners[t] = f, removeEventListener() { } }, getComputedStyle: () => ({ paddingLeft: "0", paddingTop: "0", paddingRight: "0" }) });
            const m = await import("{{new Uri(script).AbsoluteUri}}");
            m.initializeDashboardGrid({ invokeMethodAsync: (...call) => (calls.push(call), Promise.resolve()) }, "g",
                { columns: 12, gap: 8, rowHeight: 40, allowDrag: true, compact: true, _smallBreakpoint: 0, _mediumBreakpoint: 0 });
            listeners.pointerdown({ target: widgets[1], button: 0, clientX: 610, clientY: 10, preventDefault() { } });
            listeners.pointermove({ clientX: 10, clientY: 10 });
            await listeners.pointerup();
            console.log(JSON.stringify(calls.slice(1)));
            """;
        // Needs a node executable on PATH. --input-type=module lets the -e text use import and
        // top-level await.
        using var node = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("node", ["--input-type=module", "-e", page]) { RedirectStandardOutput = true })!;
        // Output is read to the end before waiting for exit, so a full pipe cannot stall Node.
        var output = await node.StandardOutput.ReadToEndAsync();
        await node.WaitForExitAsync();

        // slice(1) drops the first recorded call. What remains must be a compaction that leaves
        // both static widgets in place and puts "m" at column 1, row 5, just under "s", whose four
        // rows cover 1 to 4, followed by the drag-end report for that spot.
        Assert.Equal("""[["JsOnCompactComplete",[{"widgetId":"s","col":1,"row":1,"colSpan":4,"rowSpan":4},{"widgetId":"t","col":5,"row":9,"colSpan":4,"rowSpan":4},{"widgetId":"m","col":7,"row":1,"colSpan":4,"rowSpan":4}]],["JsOnWidgetDragEnd","m",1,5]]""", output.Trim());
    }

    [Fact]
    public void DataGridSelectColumnRegistersAndSelectsRows()
    {
        IReadOnlyCollection<Row>? selection = null;
        var cut = Render<BbDataGrid<Row>>(p => p
            .Add(g => g.Items, [new Row("x"), new Row("y")])
            .Add(g => g.SelectedItemsChanged, s => selection = s)
            .AddChildContent<BbDataGridSelectColumn<Row>>());

        // One header checkbox plus one per row makes three.
        Assert.Equal(3, cut.FindAll("[role=checkbox]").Count);
        // The second body checkbox must select only Row("y").
        cut.FindAll("tbody [role=checkbox]")[1].Click();
        Assert.Equal([new Row("y")], selection);

        // The header checkbox selects every row.
        cut.Find("thead [role=checkbox]").Click();
        Assert.Equal(2, selection!.Count);
    }

    [Fact]
    public void DataTableToolbarSearchFiltersTheRows()
    {
        var cut = Render<BbDataTable<Row>>(p => p
            .Add(t => t.Items, [new Row("xa"), new Row("yb")])
            .Add(t => t.Columns, [new() { Id = "name", Header = "Name", Value = r => r.Name }]));

        // Typing "Y" keeps "yb" and drops "xa", so the toolbar search ignores case.
        cut.Find("input").Input("Y");

        Assert.Equal(["yb"], cut.FindAll("tbody td").Select(td => td.TextContent));
    }

    [Fact]
    public void DataTableToolbarColumnsPopoverHidesAndShowsAColumn()
    {
        var cut = Render<BbDataTable<Row>>(p => p
            .Add(t => t.Items, [new Row("xa")])
            .Add(t => t.Columns, [new() { Id = "name", Header = "Name" }, new() { Id = "size", Header = "Size" }]));

        // The columns popover opens from the button with aria-haspopup=dialog. Its second checkbox
        // toggles "Size": one click hides that header and a second brings it back after "Name".
        cut.Find("button[aria-haspopup=dialog]").Click();
        cut.FindAll("[role=dialog] [role=checkbox]")[1].Click();
        Assert.Equal(["Name"], cut.FindAll("th").Select(th => th.TextContent));

        cut.FindAll("[role=dialog] [role=checkbox]")[1].Click();
        Assert.Equal(["Name", "Size"], cut.FindAll("th").Select(th => th.TextContent));
    }

    [Fact]
    public void ProviderGroupFetchesAgainWithTheSearchText()
    {
        var searches = new List<string?>();
        // The provider records each request's SearchText and always returns one item, "a", with a
        // total of 1.
        CommandItemsProvider<string> provider = request =>
        {
            searches.Add(request.SearchText);
            return ValueTask.FromResult(new CommandItemsProviderResult<string>(["a"], 1));
        };
        var cut = Render<BbCommand>(p => p
            .AddChildContent<BbCommandInput>()
            .AddChildContent<BbCommandVirtualizedGroup<string>>(g => g
                .Add(x => x.ItemsProvider, provider).Add(x => x.EnableLazyLoading, true)
                .Add(x => x.ItemValue, s => s).Add(x => x.ItemTemplate, s => b => b.AddContent(0, s))));

        cut.Find("input").Input("12");

        // Fetching is asynchronous, so the test waits until the latest request carries the typed
        // text. An earlier fetch with no search text must also have happened.
        cut.WaitForAssertion(() => Assert.Equal("12", searches.LastOrDefault()));
        Assert.Contains(searches, s => string.IsNullOrEmpty(s));
    }

    [Fact]
    public void DockSplitRendersAPanelPerChildWithHandlesBetween()
    {
        // Each group holds one tab whose body text is its title plus " body".
        DockTabGroupNode Group(string title) => new() { Tabs = [new DockTab(title, title, b => b.AddContent(0, title + " body"))] };
        // Three children but Sizes holds only one entry.
        var split = new DockSplitNode { Children = [Group("Left"), Group("Middle"), Group("Right")], Sizes = [50] };

        var cut = Render<BbDockNode>(p => p.Add(n => n.Node, split));

        // Three panels need two separators, one between each pair.
        Assert.Equal(2, cut.FindAll("[role=separator]").Count);
        Assert.Equal(["Left body", "Middle body", "Right body"], cut.FindAll("[role=tabpanel]").Select(t => t.TextContent));
        // The first element with a flex style must carry the one size, 50, as its grow factor.
        Assert.Equal("flex: 50 1 0px", cut.Find("[style^='flex:']").GetAttribute("style"));
    }
}
