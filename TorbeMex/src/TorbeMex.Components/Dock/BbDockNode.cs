namespace TorbeMex.Components;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Render dispatcher for a single dock tree node. Splits recurse into nested resizable flexes
/// (reusing the Resizable components); tab groups render a BbDockTabGroup.
/// </summary>
public class BbDockNode : ComponentBase
{
    [Parameter, EditorRequired]
    public object? Node { get; set; }

    /// <summary>
    /// Renders either a tab group or a resizable panel group whose children are further dock nodes.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // A node that is neither a split nor a tab group, including null, renders nothing.
        if (Node is not DockSplitNode split)
        {
            if (Node is DockTabGroupNode group)
            {
                // Sequence numbers here stay distinct from the split branch's 0–13, so the two
                // branches never share numbers within this builder.
                builder.OpenComponent<BbDockTabGroup>(14);
                builder.AddComponentParameter(15, "Group", group);
                builder.CloseComponent();
            }

            return;
        }

        var direction = Direction(split.Orientation);

        // Dynamic sibling counts (dropping onto an edge inserts an extra child) can make a keyless
        // <BbResizablePanelGroup> flex its existing panels against each other (LayoutLeaf) instead of
        // re-sizing them, so it never surfaces the new panel. Key the panel group itself by the
        // split's signature (id + child ids) so adding/removing a child rebuilds the whole group,
        // fresh-mounting every handle and panel.
        var splitKey = "split-" + split.Id + "-" + split.Signature;

        builder.OpenComponent<BbResizablePanelGroup>(0);
        builder.AddComponentParameter(1, "Direction", direction);
        builder.AddComponentParameter(2, "Class", "h-full w-full");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panels =>
        {
            for (var i = 0; i < split.Children.Count; i++)
            {
                var child = split.Children[i];
                // A missing size falls back to an equal share, e.g. three children with two sizes
                // give the third 100 / 3 ≈ 33.3.
                var defaultSize = i < split.Sizes.Count ? split.Sizes[i] : 100.0 / split.Children.Count;

                // A handle goes only between panels, so n children render n - 1 handles and none
                // before the first.
                if (i > 0)
                {
                    panels.OpenComponent<BbResizableHandle>(4);
                    panels.AddComponentParameter(5, "WithHandle", false);
                    panels.AddComponentParameter(6, "Class", "bg-transparent hover:bg-primary/50 active:bg-primary");
                    panels.CloseComponent();
                }

                panels.OpenComponent<BbResizablePanel>(7);
                panels.AddComponentParameter(8, "DefaultSize", defaultSize);
                // Panels cannot shrink below 8, so a nested group always keeps a grabbable width.
                panels.AddComponentParameter(9, "MinSize", 8.0);
                panels.AddComponentParameter(10, "Class", "h-full");
                panels.AddAttribute(11, "ChildContent", (RenderFragment)(panelContent =>
                {
                    // Each panel renders another BbDockNode, so the recursion depth follows the
                    // depth of the dock tree.
                    panelContent.OpenComponent<BbDockNode>(12);
                    panelContent.AddComponentParameter(13, "Node", child);
                    panelContent.CloseComponent();
                }));
                // Keying each panel by child id keeps a panel bound to its node when siblings are
                // reordered or inserted.
                panels.SetKey("panel-" + child.Id);
                panels.CloseComponent();
            }
        }));
        // The key applies to the panel group just opened and must be set before CloseComponent.
        builder.SetKey(splitKey);
        builder.CloseComponent();
    }

    private static ResizableDirection Direction(DockOrientation orientation)
        => orientation == DockOrientation.Horizontal
            ? ResizableDirection.Horizontal
            : ResizableDirection.Vertical;
}
