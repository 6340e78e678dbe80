/*
 * Holds the data for one command list entry: its value, search text, disabled flag, selection
 * callback and optional group.
 */
using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

public class CommandItemMetadata
{
    public string Value { get; set; } = null!;
    public string? SearchText { get; set; }
    public bool Disabled { get; set; }
    public EventCallback OnSelect { get; set; }
    public string? GroupId { get; set; }
}
