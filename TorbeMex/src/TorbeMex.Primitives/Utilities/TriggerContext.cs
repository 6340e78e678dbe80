using Microsoft.AspNetCore.Components;

namespace TorbeMex.Primitives.Utilities;

/// <summary>
/// What a trigger rendered with AsChild cascades (named "TriggerContext") to its child, so the
/// child element itself carries the trigger's state and behaviour.
/// </summary>
public class TriggerContext
{
    /// <summary>
    /// Gets or sets whether the controlled element is open.
    /// </summary>
    public bool IsOpen { get; set; }

    /// <summary>
    /// Gets or sets the value for the child's aria-haspopup attribute.
    /// </summary>
    public string? AriaHasPopup { get; set; }

    /// <summary>
    /// Gets or sets the id for the child's aria-controls attribute.
    /// </summary>
    public string? AriaControls { get; set; }

    /// <summary>
    /// Gets or sets whether the child should ignore pointer events while open, so a press on it
    /// counts as an outside click that closes, rather than a toggle.
    /// </summary>
    public bool SuppressPointerEventsWhenOpen { get; set; }

    /// <summary>
    /// Gets or sets the action that closes the controlled element.
    /// </summary>
    public Action? Close { get; set; }

    /// <summary>
    /// Gets or sets the action that opens or closes the controlled element.
    /// </summary>
    public Action? Toggle { get; set; }

    /// <summary>
    /// Gets or sets the action the child calls with its element, the anchor for positioning.
    /// </summary>
    public Action<ElementReference>? SetTriggerElement { get; set; }
}
